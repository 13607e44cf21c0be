using System;

namespace Britero.Sipc {
	/// <summary>
	/// 送信先の SIPC サーバが見つからない時にスローされます。
	/// </summary>
	public class SipcServerNotFoundException : ApplicationException {
		public SipcServerNotFoundException(string message) : base(message) {
		}
	}

	/// <summary>
	/// 同じ名前の SIPC サーバが既に動いているため開始できない時にスローされます。
	/// </summary>
	public class SipcServerAlreadyExistsException : ApplicationException {
		public SipcServerAlreadyExistsException(string message) : base(message) {
		}
	}
}
