using System;

namespace Britero.Sipc.Dde {
	/// <summary>
	/// DDE related Exception
	/// </summary>
	public class DdeException : ApplicationException {
		/// <param name="message">message</param>
		public DdeException(string message)
			: base(message) {
		}
		/// <param name="message">message</param>
		/// <param name="e">e</param>
		public DdeException(string message, Exception e)
			: base(message, e) {
		}
	}
}
