using System;
using System.ComponentModel;
using System.Windows.Forms;
using Britero.Lib;
using Britero.Sipc.Dde;
using Britero.Sipc.Windows;

namespace Britero.Sipc.Dde {
	/// <summary>
	/// DDE サーバを提供します。
	/// </summary>
	public class DdeServer : System.ComponentModel.Component {
		private System.ComponentModel.Container components = null;

		#region コンストラクタ
		/// <summary>
		/// DdeServer クラスのインスタンスを初期化します。
		/// </summary>
		/// <param name="container">指定したコンテナ</param>
		public DdeServer(IContainer container) {
			//
			// Win32 の containter support を利用するのに必要です。
			//
			container.Add(this);

			InitializeComponent();

			// MyInit runs only through this constructor; the parameterless one skips it.
			MyInit();
		}
		/// <summary>
		/// DdeServer クラスのインスタンスを初期化します。
		/// </summary>
		public DdeServer()
		{
			//
			// Win32 の containter support を利用するのに必要です。
			//
			InitializeComponent();
		}
		#endregion

		#region コンポーネント デザイナで生成されたコード 
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion
		private void MyInit() {
		}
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

		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void Server_Connect(object sender, DdeConnectEventArgs e) {
			// Relays the handler's event with the same args object, so Allow set by the host's
			// handlers reaches the handler that sends the acknowledgement.
			OnConnect(e);
		}
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void Server_Execute(object sender, DdeExecuteEventArgs e) {
			// Same args object as well, so Result set by the host decides between ack and busy.
			OnExecute(e);
		}
		private DdeMessageHandlerServer m_DdeMessageHandler = null;
		private const string DEFAULT_SERVICE_NAME = "MyDdeService";
		private string m_ServiceName = DEFAULT_SERVICE_NAME;
		/// <summary>
		/// この サーバの名前
		/// </summary>
		[Category("Action"), DefaultValue(DEFAULT_SERVICE_NAME)]
		public string ServiceName {
			get {
				// Never returns null: a null field falls back to the default name.
				if (m_ServiceName == null) {
					m_ServiceName = DEFAULT_SERVICE_NAME;
				}
				return m_ServiceName;
			}

			set {
				// The name is copied into the handler at Start, so changing it while running would
				// not take effect; that is refused instead.
				if (IsRunning) {
					throw new DdeException("実行中の DDE サービスの名前は変更できません。");
				}
				if (value == null) {
					throw EF.ArgumentNullException("value", "null は指定できません。");
				}
				// Trimmed before the length check, so a name of only spaces is rejected as empty.
				value = value.Trim();
				if (value.Length == 0) {
					throw EF.ArgumentException("value", value, "1 文字以上を指定して下さい。");
				}
				m_ServiceName = value;
			}
		}
		/// <summary>
		/// サーバが機能中であるかどうかを表す値
		/// </summary>
		[Browsable(false)]
		public bool IsRunning {
			get {
				// Running means a handler window exists; Start and Stop are the only places that
				// set or clear it.
				return m_DdeMessageHandler != null;
			}
		}
		/// <summary>
		/// DDE サーバを機能させます。
		/// </summary>
		public void Start() {
			// Calling Start again while running does nothing and keeps the existing window.
			if (m_DdeMessageHandler != null) {
				return;
			}
			m_DdeMessageHandler = new DdeMessageHandlerServer();
			// The name must be set before the handler starts, because initiates are matched
			// against it.
			m_DdeMessageHandler.ServiceName = ServiceName;
			m_DdeMessageHandler.Connect += new DdeConnectEventHandler(this.Server_Connect);
			m_DdeMessageHandler.Execute += new DdeExecuteEventHandler(this.Server_Execute);
			m_DdeMessageHandler.Start();
		}
		/// <summary>
		/// DDE サーバを停止させます。
		/// </summary>
		public void Stop() {
			if (m_DdeMessageHandler == null) {
				return;
			}
			// CleanUp comes before Close so the window still exists while the handler does its own
			// shutdown work.
			m_DdeMessageHandler.CleanUp();
			m_DdeMessageHandler.Close();
			// Cleared last so IsRunning stays true until the window is closed; a second Stop then
			// returns early.
			m_DdeMessageHandler = null;
		}
		/// <summary>
		/// このオブジェクトが使用しているすべてのリソースを解放します。
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Stop runs on the disposing path as well as in the finally path, and base disposal
			// runs even if Stop throws.
			try {
				// finalize で片付けるのではなく重要なので、 main thread で片付ける
				Stop();
			} finally {
				base.Dispose(disposing);
			}
		}
	}
}
