/*
 * Receives SIPC calls on a hidden window. A client finds the window by title, places a serialized
 * MessageData in named shared memory, and sends the registered message; WndProc rebuilds the
 * message, raises Message, and returns the handlers' Result to the sender.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

using static Britero.Lib.WinUtil.Win32Api;
using Britero.Sipc.Windows;

namespace Britero.Sipc {
	/// <summary>
	/// SIPC サーバのメッセージを受け取る非表示のウインドウです。
	/// クライアントはタイトル (Text) でこのウインドウを探し、登録メッセージ (MessageName) を送ります。
	/// </summary>
	internal class ServerMessageHandler : Form {
		private string m_MessageName = null;
		private int m_MessageId = 0;

		public event SipcMessageEventHandler Message;

		public ServerMessageHandler() {
			this.ShowInTaskbar = false;
			// Creating the handle here makes the window exist, and so lets it be found, without
			// ever being shown.
			this.CreateHandle();
		}

		public string MessageName {
			get { return m_MessageName; }
			set {
				m_MessageName = value;
				m_MessageId = Windowing.RegisterWindowMessage(value);
			}
		}

		/// <summary>
		/// wParam はデータの長さ、lParam はデータを置いたメモリマップドファイル名のアトムです。
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m) {
			// Until MessageName is set the id is zero, and every message goes to the base handler.
			if (m_MessageId == 0 || m.Msg != m_MessageId) {
				base.WndProc(ref m);
				return;
			}
			using (MemoryMappedFile mmFile = new MemoryMappedFile(GlobalAtom.GetName(m.LParam))) {
				MessageData message = (MessageData)new BinaryFormatter().Deserialize(
					new MemoryStream(mmFile.Get((int)m.WParam)));
				SipcMessageEventArgs e = new SipcMessageEventArgs(message);
				if (Message != null) {
					Message(this, e);
				}
				m.Result = e.Result;
			}
		}
	}
}
