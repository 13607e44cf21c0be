namespace Britero.Player
{

	/// <summary>
	/// プレイヤの例外を示す例外クラスです。
	/// </summary>
	public class PlayerException : System.ApplicationException {

		/// <summary>
		/// プレイヤの例外を構築します。
		/// </summary>
		/// <param name="message">メッセージ文字列。</param>
		public PlayerException(string message) : base(message) {}

		/// <summary>
		/// プレイヤの例外を構築します。
		/// </summary>
		/// <param name="message">メッセージ文字列。</param>
		/// <param name="e">内部例外。</param>
		public PlayerException(string message, System.Exception e) : base(message, e) {}

	}
}
