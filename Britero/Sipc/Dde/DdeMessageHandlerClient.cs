/*
 * Client end of a DDE conversation, built on the hidden window of the base class. Connect
 * broadcasts an initiate carrying atoms for the service and topic, and while that synchronous
 * broadcast runs, WndProc accepts a matching acknowledgement and records its sender as the peer;
 * if no peer is recorded, the service was not found. Execute posts a command held in global
 * memory, then runs its own filtered message loop until the peer acknowledges or terminates, or a
 * timer-checked timeout passes. A terminate from the peer clears the peer and so invalidates the
 * connection.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Britero.Lib;
using Britero.Lib.WinUtil;
using Britero.Sipc.Windows;

namespace Britero.Sipc.Dde {

	internal class DdeMessageHandlerClient : DdeMessageHandlerBase {
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DdeMessageHandlerClient() {
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent(){
			components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "DdeMessageHandlerServer";
		}
		#endregion

		// サービスのトピック
		private string m_Topic = null;

		public string Topic {
			get {
				return m_Topic;
			}
		}

		// 接続時の同期
		private bool m_Connecting = false;

		public void Connect(string serviceName, string topic) {

			if (serviceName == null) throw EF.ArgumentNullException("serviceName");
			if (topic == null) throw EF.ArgumentNullException("topic");

			this.ServiceName = serviceName;
			m_Topic = topic;

			using (Win32Api.GlobalAtom serviceAtom = new Win32Api.GlobalAtom(serviceName)) {
				using (Win32Api.GlobalAtom topicAtom = new Win32Api.GlobalAtom(topic)) {
					try {
						// The flag must be set before the broadcast, because acknowledgements
						// arrive while SendMessage is still running and WndProc accepts them only
						// while it is set; the finally clears it even if the broadcast throws.
						m_Connecting = true;

						IntPtr result =
							Win32Api.Windowing.SendMessage(
							Win32Api.Windowing.HWND_BROADCAST,
							WM_DDE_INITIATE,
							this.ThisHandle,
							MakeLong(
								(ushort)(int)serviceAtom.Handle,
								(ushort)(int)topicAtom.Handle));
					}
					finally {
						m_Connecting = false;
					}
				}
			}

			// サービスが見つからなかった場合
			if (HWndPeer == IntPtr.Zero) {
				// No matching acknowledgement arrived during the broadcast, so no peer was
				// recorded.
				throw new DdeServiceNotFoundException(
					string.Format("DDE のサービス '{0}'（トピック '{1}'）が見つかりません。", serviceName, topic));
			}
		}

		public void Execute(string command, int timeoutSeconds) {
			if (command == null) throw EF.ArgumentNullException("command");

			IntPtr hCommand = IntPtr.Zero;

			try {

				// The command is copied into a memory block whose handle is posted as lParam; the
				// outer finally frees the block once the wait ends.
				hCommand = Marshal.AllocHGlobal( GetStringSize(command) );

				this.SetString(hCommand, command);

				// A zero return from PostMessage means the post failed, and the last Win32 error
				// text is added to the message.
				if (Win32Api.Windowing.PostMessage(
					this.HWndPeer,
					WM_DDE_EXECUTE,
					this.ThisHandle,
					hCommand) == IntPtr.Zero) {
					throw new DdeException("DDE コマンドを実行できません。"
						+ Win32Api.FormatMessage(Marshal.GetLastWin32Error()));
				}


				IntPtr timerId = (IntPtr)1;
				// Timer id 1 on this window makes GetMessage return about once a second, so the
				// timeout is checked even when no DDE reply comes.
				if (Win32.SetTimer(
					this.Handle,
					timerId,
					1000, // ビジー待ちすることはないので、ここの値は重要ではないかも。
					IntPtr.Zero) == IntPtr.Zero) {
					throw new DdeException("DDE コマンド実行中にエラーが発生しました。"
						+ "タイマーを設定できませんでした。");
				}

				try {
					DateTime start = DateTime.Now;

					for (;;) {
						Win32Api.Windowing.MSG msg = new Win32Api.Windowing.MSG();
						// Only messages for this window are taken, so the loop waits for the
						// peer's reply without pumping messages for other windows.
						int isExitOrErr = Win32Api.Windowing.GetMessage(ref msg, this.ThisHandle, 0, 0);
						if (isExitOrErr < 0) {
							throw new DdeException("DDE コマンド実行中にエラーが発生しました。"
								+ "GetMessage でエラーが発生しました。");
						}

						// check timeout
						if (msg.message == WM_TIMER) {
							TimeSpan ts = DateTime.Now - start;
							// Checked only on timer ticks, so the error can come up to one tick
							// late: with the default of 3 seconds it comes on the first tick after
							// 3 s have passed, about 4 s after posting.
							if (ts.TotalSeconds > timeoutSeconds) {
								throw new DdeException("DDE コマンドを実行できません。"
									+ "DDE_EXECUTE がタイムアウトしました。");
							}
						}

						// An ACK from the peer ends the wait; a busy ACK means no one accepted the command.
						if (msg.message == WM_DDE_ACK && msg.wParam == this.HWndPeer) {
							UIntPtr status, hCommands;
							Win32.Dde.UnpackDDElParam(WM_DDE_ACK, msg.lParam, out status, out hCommands);
							// The packed lParam is freed right after unpacking, before the status
							// is tested.
							Win32.Dde.FreeDDElParam(WM_DDE_ACK, msg.lParam);
							if (((uint)status & (uint)Win32.Dde.DDEACK_ACK) == 0) {
								throw new DdeException("DDE コマンドを実行できません。"
									+ "DDE サーバーがコマンドを受け付けませんでした。");
							}
							break;

						}
						else if (msg.message == WM_DDE_TERMINATE && msg.wParam == this.HWndPeer) {

							// Clears the peer before the disconnect is reported; a terminate reply
							// is posted only if none was sent before.
							this.CleanUp();
							throw new DdeException("DDE コマンドを実行できません。"
								+ "DDE サーバーが接続を切断しました。");

						}
						else {
							// Windows フォームのメッセージ処理によってメッセージを転送する
							Message _msg = new Message();
							// Other messages, including timer ticks, go through WndProc, so its
							// terminate and acknowledgement handling still runs.
							_msg.Msg = msg.message;
							_msg.HWnd = msg.hwnd;
							_msg.WParam = msg.wParam;
							_msg.LParam = msg.lParam;
							this.WndProc(ref _msg);
						}

						// GetMessage returns zero on WM_QUIT, and that ends the wait as well; the quit
						// is posted again for the application's own message loop.
						if (isExitOrErr == 0) {
							Win32.PostQuitMessage((int)msg.wParam);
							break;
						}
					}
				}
				finally {
					// The timer is killed on every exit from the loop: acknowledgement, error or
					// quit.
					Win32.KillTimer(this.Handle, timerId);
				}
			}
			catch (DdeException) {
				throw;
			}
			catch (Exception ex) {
				// Other errors, such as a failed allocation, are wrapped with the original kept as
				// inner exception.
				throw new DdeException("DDE コマンド実行中にエラーが発生しました。" + ex.Message, ex);
			}
			finally {
				if (hCommand != IntPtr.Zero) {
					Marshal.FreeHGlobal(hCommand);
				}
			}
		}

		protected override void WndProc(ref Message m) {

			switch (m.Msg) {
				case WM_DDE_TERMINATE:

					// 指定した相手先からの場合

					if (this.HWndPeer != IntPtr.Zero && m.WParam == this.HWndPeer) {

						// Replies with its own terminate (once per handler) and clears the peer,
						// which makes IsValid false; the message is not passed on.
						this.SendTerminate(this.HWndPeer);

						this.HWndPeer = IntPtr.Zero;

						m.Result = IntPtr.Zero;
						return;
					}

					goto default;

				case WM_DDE_ACK:

					// 指定したサービス・トピック向けの場合

					if (m_Connecting) {
						// During Connect, the low and high words of lParam carry the service and
						// topic atoms sent back by a responder.
						ushort lo, hi;
						GetWords(m.LParam, out lo, out hi);

						try {
							string service = Win32Api.GlobalAtom.GetName((IntPtr)lo);
							string topic = Win32Api.GlobalAtom.GetName((IntPtr)hi);

							// Names are compared ignoring case; on a mismatch the peer is left
							// unchanged, and the finally still deletes both atoms before default
							// handling.
							if (string.Compare(service, this.ServiceName, true) != 0) {
								goto default;
							}

							if (string.Compare(topic, this.Topic, true) != 0) {
								goto default;
							}

							// Each matching acknowledgement overwrites the peer, so if several
							// servers answer, the last to answer becomes the peer.
							this.HWndPeer = m.WParam;

						}
						finally {
							// The responder's atoms are deleted whether or not they matched.
							Win32Api.GlobalAtom.Delete((IntPtr)lo);
							Win32Api.GlobalAtom.Delete((IntPtr)hi);
						}
					}

					goto default;
				default:
					base.WndProc (ref m);
					break;
			}
		}
	}
}
