/*
 * Carries one message from client to server as a serialized object; the payload in Data must
 * itself be serializable, or serializing the whole message fails.
 */
using System;

namespace Britero.Sipc {
	/// <summary>
	/// SipcClient がシリアライズしてサーバへ送るメッセージです。
	/// </summary>
	[Serializable]
	public class MessageData {
		private readonly string m_HandlerName;
		private readonly string m_MessageName;
		private readonly object m_Data;

		public MessageData(string handlerName, string messageName, object data) {
			m_HandlerName = handlerName;
			m_MessageName = messageName;
			m_Data = data;
		}

		public string MessageName {
			get { return m_MessageName; }
		}

		public object Data {
			get { return m_Data; }
		}
	}
}
