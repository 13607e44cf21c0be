/*
 * Pairs a received MessageData with the value returned to the sending client; Result stays zero
 * unless a handler sets it, and the last value set wins.
 */
using System;

namespace Britero.Sipc {
	/// <summary>
	/// SIPC サーバが受け取ったメッセージと、クライアントへ返す値です。
	/// </summary>
	public class SipcMessageEventArgs : EventArgs {
		private readonly MessageData m_Message;
		private IntPtr m_Result = IntPtr.Zero;

		public SipcMessageEventArgs(MessageData message) {
			m_Message = message;
		}

		public MessageData Message {
			get { return m_Message; }
		}

		/// <summary>
		/// SipcClient.Send の戻り値になります。
		/// </summary>
		public IntPtr Result {
			get { return m_Result; }
			set { m_Result = value; }
		}
	}
}
