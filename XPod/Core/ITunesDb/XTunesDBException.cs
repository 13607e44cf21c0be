using System;

namespace XPod.Core.ITunesDb
{
	/// <summary>XTunesDB の基底例外クラスです。</summary>
	public class XTunesDBException : XPodException
	{
		/// <summary>コンストラクタです。</summary>
		public XTunesDBException(string message) : base(message)
		{
		}
		/// <summary>コンストラクタです。</summary>
		public XTunesDBException(string message, Exception e) : base(message, e)
		{
		}
	}
}
