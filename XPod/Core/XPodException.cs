using System;

namespace XPod.Core
{
	///<summary>XPod.Core 用の XException クラス</summary>
	public class XPodException : ApplicationException
	{
		///<summary>コンストラクタ</summary>
		public XPodException(string message) 
			: base(message)
		{
		}
		///<summary>コンストラクタ</summary>
		public XPodException(string message, Exception e) 
			: base(message, e)
		{
		}
	}

	/// <summary>
	/// iTunesDb への操作命令が完了しない状態でデータベースが閉じられた時に例外をスローします。
	/// </summary>
	public class XPodDbAlreadyClosedException : XPodException
	{
		/// <summary>
		/// XPodDbAlreadyClosedException クラスの新しいインスタンスを初期化します。
		/// </summary>
		public XPodDbAlreadyClosedException() : base("既に iPod から切断しています。")
		{}
	}

	/// <summary>
	/// iTunesDb への操作命令が完了しない状態で同じメソッドが呼び出された場合に
	/// 例外をスローします。
	/// </summary>
	public class XPodDbAlreadyOpenedException : XPodException
	{
		/// <summary>
		/// XPodDbAlreadyOpenedException クラスの新しいインスタンスを初期化します。
		/// </summary>
		public XPodDbAlreadyOpenedException() : base("既に iPod に接続しています。")
		{}
	}

	/// <summary>
	/// 特定のオブジェクトが有効でない、または互換性がなく
	/// 操作に適さない状態で、それを操作した場合に例外をスローします。
	/// </summary>
	public class XPodInvalidOperationException : XPodException
	{
		/// <summary>
		/// XPodInvalidOperationException クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		public XPodInvalidOperationException(string message) : base(message)
		{}
		/// <summary>
		/// XPodInvalidOperationException クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		/// <param name="e">内部例外。</param>
		public XPodInvalidOperationException(string message, System.Exception e) : base(message, e)
		{}
	}

	/// <summary>
	/// 特定の曲ファイルが有効でない、又は互換性がない場合に例外をスローします。
	/// </summary>
	public class XPodFileNotAcceptableException : XPodInvalidOperationException
	{
		/// <summary>
		/// XPodFileNotAcceptableException クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		public XPodFileNotAcceptableException(string message) : base(message)
		{}
		/// <summary>
		/// XPodFileNotAcceptableException クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		/// <param name="e">内部例外。</param>
		public XPodFileNotAcceptableException(string message, System.Exception e) : base(message, e)
		{}
	}


	/// <summary>
	/// 特定の曲ファイルが iPod が保持しているリストから削除出来ない場合に例外をスローします。
	/// </summary>
	public class XPodFileCannotRemoveException : XPodInvalidOperationException
	{
		/// <summary>
		/// XPodFileCannotRemoveException クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		public XPodFileCannotRemoveException(string message) : base(message)
		{}
		/// <summary>
		/// XPodFileCannotRemoveException クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		/// <param name="e">内部例外。</param>
		public XPodFileCannotRemoveException(string message, System.Exception e) : base(message, e)
		{}
	}


	/// <summary>
	/// iTunesDb の読み書きに失敗した時にスローされます。
	/// </summary>
	public class XPodITunesDbException : XPodException
	{
		/// <summary>
		/// XPodITunesDbException クラスの新しいインスタンスを初期化します
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		public XPodITunesDbException(string message) : base(message)
		{}
		/// <summary>
		/// XPodITunesDbException クラスの新しいインスタンスを初期化します
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		/// <param name="e">内部例外。</param>
		public XPodITunesDbException(string message, System.Exception e) : base(message, e)
		{}
	}

	/// <summary>
	/// iTunesDb の構造に対する例外処理や、構造に対する矛盾が発生した時にスローされます。
	/// </summary>
	public class XPodITunesDbStructureException : XPodException
	{
		/// <summary>
		/// XPodITunesDbStructureException クラスの新しいインスタンスを初期化します
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		public XPodITunesDbStructureException(string message) : base(message)
		{}
		/// <summary>
		/// XPodITunesDbStructureException クラスの新しいインスタンスを初期化します
		/// </summary>
		/// <param name="message">メッセージの内容。</param>
		/// <param name="e">内部例外。</param>
		public XPodITunesDbStructureException(string message, System.Exception e) : base(message, e)
		{}
	}
}
