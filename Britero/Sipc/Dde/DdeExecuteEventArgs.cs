using System;
using Britero.Lib;

namespace Britero.Sipc.Dde {
	/// <summary>
	/// DdeExecuteEventHandler デリゲートのイベント データを提供します。
	/// </summary>
	public class DdeExecuteEventArgs : EventArgs {

		/// <summary>
		/// コマンド列のクライアントトピック
		/// </summary>
		/// <value>コマンド列のクライアントトピック</value>
		private string m_Topic;
		/// <summary>
		/// コマンド列のクライアントトピックを返します。
		/// </summary>
		public string Topic {
			get {
				return m_Topic;
			}
		}

		/// <summary>
		/// 実行するコマンド列
		/// </summary>
		private string m_Command;
		/// <summary>
		/// 実行するコマンド列を返します。
		/// </summary>
		public string Command {
			get {
				return m_Command;
			}
		}

		/// <summary>
		/// DdeExecuteEventHandler イベントのハンドラの実行の結果を表します。
		///
		/// <p>Ack:   コマンドの実行の完了を表します。
		/// Busy:  処理中のコマンドがあることを表します。このとき、サーバはコマンドを送信したクライアントに busy フラグ付きの WM_DDE_ACK を返します。</p>
		/// </summary>
		public enum Results {
			/// <summary>
			/// このとき、サーバはコマンドを送信したクライアントに WM_DDE_ACK を返します。
			/// </summary>
			Ack,
			/// <summary>
			/// このとき、サーバはコマンドを送信したクライアントに busy フラグ付きの WM_DDE_ACK を返します。
			/// </summary>
			Busy
		}
		/// <summary>
		/// Result  (DdeExecuteEventArgs.Results)
		/// </summary>
		/// <value>DdeExecuteEventArgs.Results</value>
		private Results m_Result = Results.Busy;
		/// <summary>
		/// DdeExecuteEventHandler イベントのハンドラの実行の結果を返します。
		///
		/// <p>Ack:   コマンドの実行の完了を表します。サーバはコマンドを送信したクライアントに WM_DDE_ACK を返します。
		/// Busy:  処理中のコマンドがあることを表します。このとき、サーバはコマンドを送信したクライアントに busy フラグ付きの WM_DDE_ACK を返します。</p>
		/// </summary>
		public Results Result {
			get {
				return m_Result;
			}
			set {
				m_Result = value;
			}
		}

		/// <summary>
		/// DdeExecuteEventArgs クラスのインスタンスを初期化します。
		/// </summary>
		/// <param name="topic">コマンド列のクライアントトピック</param>
		/// <param name="command">コマンド列</param>
		public DdeExecuteEventArgs(string topic, string command) {
			// Both arguments are required; a null command is filtered out before this constructor
			// is called.
			if (topic == null) {
				throw EF.ArgumentNullException("topic");
			}
			if (command == null) {
				throw EF.ArgumentNullException("command");
			}
			m_Topic = topic;
			m_Command = command;
		}
	}
}
