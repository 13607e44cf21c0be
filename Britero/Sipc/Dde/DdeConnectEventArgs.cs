using System;
using Britero.Lib;

namespace Britero.Sipc.Dde {
	/// <summary>
	/// DdeConnectEventHandler デリゲートのイベント データを提供します。
	/// </summary>
	public class DdeConnectEventArgs : EventArgs {
		/// <summary>
		/// トピック
		/// </summary>
		private string m_Topic;
		/// <summary>
		/// クライアントのトピックを表す値
		/// </summary>
		public string Topic {
			get {
				return m_Topic;
			}
		}
		/// <summary>
		/// 接続を許可するかどうかを決める値
		/// </summary>
		public bool Allow {
			get {
				return m_Allow;
			}
			set {
				m_Allow = value;
			}
		}
		/// <summary>
		/// Connections are refused unless a handler opts in.
		/// </summary>
		private bool m_Allow = false;
		/// <summary>
		/// DdeConnectEventArgs クラスのインスタンスを初期化します。
		/// </summary>
		/// <param name="topic">クライアントのトピック</param>
		public DdeConnectEventArgs(string topic) {
			// The server passes the name read from the topic atom, so the topic here is never
			// null.
			if (topic == null) {
				throw EF.ArgumentNullException("topic");
			}
			m_Topic = topic;
		}
	}
}
