namespace Britero.Sipc.Dde {
	/// <summary>
	/// DDE サービスが見つからない場合にスローされる例外
	/// </summary>
	public class DdeServiceNotFoundException : DdeException {
		/// <param name="message">message</param>
		public DdeServiceNotFoundException(string message) : base(message) {
		}
	}
}
