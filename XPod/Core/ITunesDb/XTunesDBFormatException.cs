using System;

namespace XPod.Core.ITunesDb
{
	/// <summary>XTunesDB ファイルの形式が不正なときに発生します。</summary>
	public class XTunesDBFormatException : XTunesDBException
	{
		/// <summary>コンストラクタです。</summary>
		public XTunesDBFormatException(string message) : base(message)
		{
		}
		/// <summary>コンストラクタです。</summary>
		public XTunesDBFormatException(string message, Exception e) : base(message, e)
		{
		}
	}
}
