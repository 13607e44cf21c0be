using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Britero.Lib;
using Britero.Lib.WinUtil;
using Britero.Sipc.Windows;

namespace Britero.Sipc.Dde {
	using Dde = Britero.Sipc.Windows.Win32.Dde;

	/// <summary>
	/// Summary description for DdeMessageHandlerServer.
	/// </summary>
	internal class DdeMessageHandlerServer : DdeMessageHandlerBase {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;
		/// <summary>
		/// Topic from the last accepted initiate; every Execute event of the conversation reports
		/// it, so a later initiate that is accepted replaces it.
		/// </summary>
		private string m_LastTopic = null;

		public DdeMessageHandlerServer() {
			InitializeComponent();
		}
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region メソッド定義のないコンポーネント デザイナ生成のコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		///</summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "DdeMessageHandlerServer";
		}
		#endregion

		#region NotifyXxx
		#region Connect
		/// <summary>
		/// DDE クライアントから Connect メッセージを受け取るときに発生します。
		/// </summary>
		public event DdeConnectEventHandler Connect;
		/// <summary>
		/// Connect イベントを発生させます。
		/// </summary>
		/// <param name="e">e</param>
		protected virtual void OnConnect(DdeConnectEventArgs e) {
			if (Connect != null) {
				// すべてのイベント ハンドラを呼び出す
				Connect(this, e);
			}
		}
		#endregion
		#region Execute
		/// <summary>
		/// DDE クライアントから Execute メッセージを受け取るときに発生します。
		/// </summary>
		public event DdeExecuteEventHandler Execute;

		/// <summary>
		/// Execute イベントを発生させます。
		/// </summary>
		/// <param name="e">e</param>
		protected virtual void OnExecute(DdeExecuteEventArgs e) {
			if (Execute != null) {
				// すべてのイベント ハンドラを呼び出す
				Execute(this, e);
			}
		}
		#endregion
		#endregion // NotifyXxx
		#region Message processing
		/// <summary>
		/// Overrides the WndProc method. Redirects all the messages to the base class if unhandled.
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Each handled case sets Result and returns before base.WndProc; any case that falls
			// through reaches the default procedure.
			switch(m.Msg) {
			case Dde.WM_DDE_INITIATE:
				if (ServiceName != null) {
					// 本来 Client の方から指定されるべきアプリケーションの atom を作る
					using (Win32Api.GlobalAtom atomService = new Win32Api.GlobalAtom(ServiceName, false)) {
						ushort atomApp, atomTopic;
						// LParam carries the application atom in one word and the topic atom in
						// the other.
						GetWords(m.LParam, out atomApp, out atomTopic);
						// An application atom of zero is a wildcard initiate, so it is answered
						// just like one naming this service.
						if (atomApp == 0 || (IntPtr)atomApp == atomService.Handle) {
							// Only one conversation at a time: once a peer is set, further
							// initiates are swallowed unanswered, and a zero topic atom is never
							// accepted.
							if (HWndPeer == IntPtr.Zero
								&& atomTopic != 0
								) {
								// トピック名を取得する
								string topic = Win32Api.GlobalAtom.GetName((IntPtr)atomTopic);

								// トピック名を保存する
								m_LastTopic = topic;

								// connect 確認イベントを発火する
								DdeConnectEventArgs eConn = new DdeConnectEventArgs(topic);
								// Handlers must set Allow during this call; it defaults to false,
								// so with no handler attached no connection is made.
								OnConnect(eConn);
								// The peer handle is stored before the acknowledgement is sent, so
								// messages the client sends while SendMessage is in progress are
								// already recognised as coming from the peer.
								if (eConn.Allow) {
									// アプリケーションは Connect を許可した
									using (Win32Api.GlobalAtom atomTopicString = new Win32Api.GlobalAtom(topic, false)) {
										// Client の Handle
										this.HWndPeer = m.WParam;

										// ACK を返す
										Win32Api.Windowing.SendMessage(HWndPeer, Dde.WM_DDE_ACK, ThisHandle,
											MakeLong((ushort)(int)atomService.Handle, (ushort)(int)atomTopicString.Handle));
									}
								}
							}
							// Initiate には応答しない探査用なので
							m.Result = IntPtr.Zero;
							// Returning here keeps a matching initiate away from the default
							// procedure whether it was accepted or refused.
							return;
						}
					}
				}
				// ここまで来たら Default Procedure で処理
				break;
			case Dde.WM_DDE_EXECUTE:
				{
					// Commands from any window other than the connected peer go to the default
					// procedure without an acknowledgement.
					if (HWndPeer != IntPtr.Zero && m.WParam == HWndPeer) {
						// コマンドを得る
						string command = GetString(m.LParam);
						// Stays false when the command text cannot be read, so the reply is busy
						// and no event is raised.
						bool ack = false;
						if (command != null) {
							// Execute イベントを発火する
							DdeExecuteEventArgs e = new DdeExecuteEventArgs(m_LastTopic, command);
							OnExecute(e);
							// Busy is also the answer when no handler changes Result, because Busy
							// is the default.
							ack = (e.Result == DdeExecuteEventArgs.Results.Ack);
						}

						// Posted message
						Win32Api.Windowing.PostMessage(m.WParam, Dde.WM_DDE_ACK, ThisHandle,
							Dde.PackDDElParam(Dde.WM_DDE_ACK, ack ? Dde.DDEACK_ACK : Dde.DDEACK_BUSY, m.LParam));

						// Client へは応答しない
						m.Result = IntPtr.Zero;
						return;
					}
				}
				// ここまで来たら Default Procedure で処理
				break;
			// Terminate is answered with a terminate of our own, then the peer is cleared so a new
			// initiate can connect.
			case Dde.WM_DDE_TERMINATE:
				// Client は終了した
				if (HWndPeer != IntPtr.Zero && m.WParam==HWndPeer) {
					SendTerminate(HWndPeer);
					// Cleared after sending, since SendTerminate needs the old handle.
					HWndPeer = IntPtr.Zero;
					m.Result = IntPtr.Zero;
					return;	// break skip: base.WndProc(ref m);
				}
				// else スルー
				break;
			}
			base.WndProc(ref m);
		}
		#endregion
	}
}
