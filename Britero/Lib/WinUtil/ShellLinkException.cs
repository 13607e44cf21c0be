using System;
using System.IO;

namespace Britero.Lib.WinUtil
{
	/// <summary>
	/// シェルのショートカット操作で発生したエラーを表す例外です。
	/// </summary>
	public class ShellLinkException : IOException
	{
		#region コンストラクタ

		/// <summary>
		/// 指定したエラーメッセージを使用して、
		/// <see cref="ShellLinkException"/> クラスの新しいインスタンスを初期化し
		/// ます。
		/// </summary>
		public ShellLinkException(string message) : base(message){}

		/// <summary>
		/// 指定したエラーメッセージと、この例外の原因である内部例外への参照を使用して、 
		/// <see cref="ShellLinkException"/> クラスの新しいインスタンスを初期化し
		/// ます。
		/// </summary>
		public ShellLinkException(string message, Exception e) : base(message, e)
		{}
		#endregion
	}
}
