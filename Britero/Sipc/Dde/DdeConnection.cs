using System;
using Britero.Lib;
using Britero.Lib.WinUtil;

namespace Britero.Sipc.Dde {
	/// <summary>DDE 型コマンド実行をするための接続クラス。
	/// DDE サーバーとトピックによる接続を管理します。<br />
	/// スレッドセーフではありません。
	/// </summary>
	public class DdeConnection : IDisposable {
		private string m_ServiceName;
		private string m_Topic;

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both the Dispose path and the finalizer path send the terminate, and Dispose also frees the
		/// hidden window; errors are swallowed so that disposal never throws.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (m_DdeMessageHandler != null) {
				try {
					m_DdeMessageHandler.CleanUp();
					if (disposing) m_DdeMessageHandler.Dispose();
				}
				catch (Exception) {
					// ignore errors.
				}
			}
		}

		~DdeConnection() {
			Dispose(false);
		}

		/// <summary>
		/// この接続に対応している DDE サーバーの名前を取得する
		/// </summary>
		public string ServiceName {
			get {
				return m_ServiceName;
			}
		}

		/// <summary>
		/// この接続に対応している DDE サービスのトピック
		/// </summary>
		public string Topic {
			get {
				return m_Topic;
			}
		}

		private DdeMessageHandlerClient m_DdeMessageHandler = null;

		public DdeConnection(string serviceName, string topic) {
			if (serviceName == null)
				throw EF.ArgumentNullException("serviceName");
			if (topic == null)
				throw EF.ArgumentNullException("topic");

			try {
				m_DdeMessageHandler = new DdeMessageHandlerClient();
				m_DdeMessageHandler.Start();
				m_DdeMessageHandler.Connect(serviceName, topic);
			}
			catch (Exception ex) {
				// Clearing the handler makes IsValid false, and the half-built window is left for
				// the finalizer.
				m_DdeMessageHandler = null; // dispose by finalizer
				throw ex;
			}

			m_ServiceName = serviceName;
			m_Topic = topic;
		}

		public void Close() {
			Dispose();
		}

		/// <summary> 接続が有効かどうかを取得します。
		/// </summary>
		public bool IsValid {
			get {
				// Validity becomes false after Dispose, after the peer sends a terminate, or when
				// Connect failed.
				return m_DdeMessageHandler != null && m_DdeMessageHandler.IsValid;
			}
		}

		private void CheckValid() {
			if (!IsValid) throw new DdeException("この接続は既に切断されています。");
		}

		/// <summary>
		/// execute 命令を実行する
		/// </summary>
		/// <param name="command">実行する execute コマンド。[COMMAND(args,...)] の形式</param>
		public void Execute(string command) {
			// The timeout defaults to 3 seconds.
			Execute(command, 3);
		}

		/// <summary>
		/// execute 命令を実行する
		/// </summary>
		/// <param name="command">実行する execute コマンド。[COMMAND(args,...)] の形式</param>
		/// <param name="timeoutSeconds">命令実行後のタイムアウト時間(秒)。</param>
		public void Execute(string command, int timeoutSeconds) {
			CheckValid();

			m_DdeMessageHandler.Execute(command, timeoutSeconds);
		}
	}
}
