/*
 * Hidden Windows Forms window that serves as the local end of a DDE conversation and holds its
 * state: its own and the peer's window handles, the text encoding choice and a one-time terminate
 * flag. Start must run before any messaging so that the own handle is cached. Setting the peer
 * handle decides whether strings are exchanged as UTF-16 or ANSI, and the string helpers read and
 * write null-terminated text in global memory blocks to match.
 */
using System;
using Britero.Lib;
using Britero.Lib.WinUtil;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Britero.Sipc.Dde {
	internal class DdeMessageHandlerBase : System.Windows.Forms.Form {

		protected const int WM_TIMER = 0x0113;
		protected const int WM_DDE_INITIATE = 0x03E0;
		protected const int WM_DDE_TERMINATE = 0x03E1;
		protected const int WM_DDE_ACK = 0x03E4;
		protected const int WM_DDE_EXECUTE = 0x03E8;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DdeMessageHandlerBase() {
			InitializeComponent();
			MyInit();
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
		private void InitializeComponent() {
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(472, 257);
			this.Name = "DdeMessageHandler";
			this.Text = "DdeMessageHandler";
		}

		private void MyInit() {
		}
		#endregion

		private IntPtr m_ThisHandle = IntPtr.Zero;
		private IntPtr m_HWndPeer = IntPtr.Zero;
		private bool m_UseUnicode = false;
		private string m_ServiceName = null;
		/// <summary>
		/// Set once a terminate has been posted and never reset, so a handler posts at most one
		/// WM_DDE_TERMINATE in its lifetime.
		/// </summary>
		private bool m_Terminated = false;

		public void Start() {
			// CreateControl creates the window handle without showing the form; the handle is
			// cached for use as a message parameter.
			CreateControl();
			m_ThisHandle = Handle;
		}

		protected IntPtr ThisHandle {
			get {
				return m_ThisHandle;
			}
		}

		public string ServiceName {
			get {
				return m_ServiceName;
			}
			set {
				if (value == null) throw EF.ArgumentNullException("value");
				m_ServiceName = value;
			}
		}

		protected IntPtr HWndPeer {
			get {
				return m_HWndPeer;
			}
			set {
				m_HWndPeer = value;

				if (value == IntPtr.Zero) {
					m_UseUnicode = false;
				}
				else {
					// UTF-16 is used only when both windows are Unicode windows; otherwise ANSI is
					// used, and clearing the peer resets the choice to ANSI.
					m_UseUnicode =
						Win32Api.Windowing.IsWindowUnicode(m_ThisHandle)
						&&
						Win32Api.Windowing.IsWindowUnicode(m_HWndPeer)
						;
				}
			}
		}

		public bool IsValid {
			get {
				return m_HWndPeer != IntPtr.Zero;
			}
		}

		protected bool UseUnicode {
			get {
				return m_UseUnicode;
			}
		}

		/// <summary>
		/// Treats a zero result as failure and puts the called function's name in the message.
		/// </summary>
		protected void DdeCheck(string funcName, int resultCode) {
			if (resultCode == 0) {
				throw new System.ApplicationException(funcName + " failed.");
			}
		}

		/// <summary>
		/// Packs two 16-bit words into one value, low word first: lo 0x0001 and hi 0x0002 give
		/// 0x00020001.
		/// </summary>
		protected IntPtr MakeLong(ushort lo, ushort hi) {
			return (IntPtr)(lo | (hi << 16));
		}

		/// <summary>
		/// Inverse of MakeLong: 0x00020001 splits into lo 0x0001 and hi 0x0002.
		/// </summary>
		protected void GetWords(IntPtr value, out ushort lo, out ushort hi) {
			lo = (ushort) ( (int)value & 0xFFFF );
			hi = (ushort) ( (int)value >> 16 & 0xFFFF );
		}

		protected void SendTerminate(IntPtr hwndTarget) {
			if (m_Terminated == false) {
				Win32Api.Windowing.PostMessage(
					hwndTarget,
					WM_DDE_TERMINATE,
					m_ThisHandle,
					IntPtr.Zero);

				m_Terminated = true;
			}
		}

		/// <summary>
		/// The peer handle is cleared even if posting the terminate throws, so the connection reads
		/// as invalid afterwards.
		/// </summary>
		public void CleanUp() {
			if (m_HWndPeer != IntPtr.Zero) {
				try {
					SendTerminate(m_HWndPeer);
				}
				finally {
					m_HWndPeer = IntPtr.Zero;
				}
			}
		}

		protected string GetString(IntPtr hGlobal) {
			// The block must be locked to get a usable pointer; the finally unlocks it on every
			// path, including a failed read.
			IntPtr buffer = Win32Api.GlobalLock(hGlobal);
			if (buffer == IntPtr.Zero) throw new System.ApplicationException("メモリをロックできません。");
			try {
				// The string is read up to its terminating \0, however long it is.
				if (this.UseUnicode) {
					return Marshal.PtrToStringUni(buffer);
				}
				else {
					return Marshal.PtrToStringAnsi(buffer);
				}

			}
			finally {
				Win32Api.GlobalUnlock(hGlobal);
			}
		}

		/// <summary>
		/// Sized for UTF-16 at two bytes per char plus the terminator: "abc" needs (3 + 1) * 2 = 8
		/// bytes; the same size is used for ANSI text.
		/// </summary>
		protected int GetStringSize(string value) {
			if (value == null) throw EF.ArgumentNullException("value");

			// 終端の \0 分も含める
			return ((value.Length + 1) * 2);
		}

		protected void SetString(IntPtr hGlobal, string value) {
			IntPtr buffer = Win32Api.GlobalLock(hGlobal);
			if (buffer == IntPtr.Zero) throw new System.ApplicationException("メモリをロックできません。");
			try {
				// The copy encoding follows UseUnicode, as GetString does, so both ends agree once
				// the peer handle is set.
				if (this.UseUnicode) {
					Win32Api.lstrcpyW(buffer, value);
				}
				else {
					Win32Api.lstrcpyA(buffer, value);
				}

			}
			finally {
				Win32Api.GlobalUnlock(hGlobal);
			}
		}
	}
}
