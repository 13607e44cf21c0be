using System;

namespace Britero.Sipc.Dde {
	/// <summary>
	/// Summary description for DdeExecuteCommandException.
	/// </summary>
	public class DdeExecuteCommandException : ApplicationException {
		/// <param name="message">吐く値</param>
		public DdeExecuteCommandException(string message) : base(message) {
		}
	}
}
