using System;
using System.ComponentModel;

using Britero.Lib;
using static Britero.Lib.WinUtil.Win32Api;

namespace Britero.Sipc {

	/// <summary>
	/// SingleProcessInterProcessCommunication(SIPC) プロトコルでプロセス間メッセージング。<br></br>
	/// 複数のクライアントが送信するメッセージを受信します。
	/// </summary>
	/// <seealso cref="SipcController"/>
	/// <seealso cref="SipcClient"/>
	/// <seealso cref="ServerMessageHandler"/>
	/// <seealso cref="SipcServerAlreadyExistsException"/>
	/// <seealso cref="SipcMessageEventHandler"/>
	/// <seealso cref="SipcMessageEventArgs"/>
	/// <remarks>
	///		名前空間の命名について
	///		SingleProcessInterProcessCommunication => "sipc"
	///		MemoryMappedFile => SIPC で行われる処理。
	///		
	///		それ専用の専有メモリマップドファイルとメモリ要求を行う。
	///		而してメッセージ送信側で参照カウンタを管理し、
	///		過去に作った名前と被らないように被らないようにするという、
	///		実にシンプルなものになっています。
	/// </remarks>
	public class SipcServer : IDisposable {

		#region プロパティ --------------------

		/// <summary>
		/// このサーバアプリケーションの名前を取得します
		/// </summary>
		public string ApplicationName {
			get { return m_ApplicationName; }
		}

		/// <summary>
		/// 稼動中かどうかを示す値
		/// </summary>
		public bool IsRunning {
			get { return (this.m_ServerMessageHandler != null); }
		}
		#endregion

		#region メンバ変数 --------------------

		/// <summary>
		/// このサーバのアプリケーション名を示す文字列
		/// （複数のクライアントから通信を受けられます）
		/// </summary>
		private string m_ApplicationName = null;

		/// <summary>
		/// サーバにおけるメッセージを受け取るためのハンドラ
		/// </summary>
		private ServerMessageHandler m_ServerMessageHandler = null;
		/// <summary>
		/// サーバ側のメッセージを受け取るウィンドウのタイトルを示す文字列。
		/// <em>messateName</em> ではありません。<seealso cref="MessageId"/>
		/// また、このハンドラ名はやりとりする <em>message Id</em> を一意にするための
		/// 文字列も兼ねています。
		/// </summary>
		private string m_ServerMessageHandlerName = null;
		/// <summary>
		/// このハンドラとやり取りが行われる一意性を持った文字列です。
		/// `MESSAGE(user)' ではありません。
		/// </summary>
		private string m_MessageName = null;
		private string m_StartLockName = null;


		/// <summary>
		/// SIPC のメッセージのサフィックスにつくタイトル。<br></br>
		/// (Window/タイトルバーのテキスト)
		/// </summary>
		private static readonly string MESSAGE_HANDLER_CAPTION_SUFFIX =
			".sipc.messageHandler.window";

		/// <summary>
		/// SIPC のメッセージのサフィックスにつくメッセージ。
		/// (WINAPI/RegisterWindowMessage 関数のパラメータ名)
		/// </summary>
		private static readonly string MESSAGE_HANDLER_MESSAGE_SUFFIX =
			".sipc.messageHandler.message";

		/// <summary>
		/// SIPC システム用のメッセージ先頭文字列
		/// </summary>
		private static readonly string SYSTEM_MESSAGE_PREFIX = "_";

		private static readonly string SUPPLANT_MESSAGE = 
			SYSTEM_MESSAGE_PREFIX + "supplant";
		#endregion // メンバ変数 --------------------

		#region メソッド --------------------

		#region コンストラクタ

		public SipcServer(string applicationName) {
			if (applicationName == null) {
				throw EF.ArgumentNullException("applicationName");
			}
			m_ApplicationName = applicationName;
			m_ServerMessageHandlerName = GetHandlerName(this.ApplicationName);
			m_MessageName = GetMessageName(this.ApplicationName);
			m_StartLockName = applicationName + ".startLock";
		}

		public static string GetHandlerName(string serverName) {
			return serverName + MESSAGE_HANDLER_CAPTION_SUFFIX;
		}

		public static string GetMessageName(string serverName) {
			return serverName + MESSAGE_HANDLER_MESSAGE_SUFFIX;
		}

		public static int MessageId( string serverName ) {
			return Windowing.RegisterWindowMessage( GetMessageName(serverName) );
		}

		#endregion // コンストラクタ

		#region パブリック メソッド --------------------
		/// <summary>
		/// サーバーとして稼動して、メッセージを処理します。
		/// </summary>
		public void Start() {
			if (this.IsRunning) {
				return;
			}

			// サーバを起動するプロセス間で競合する可能性があります。
			// それを防ぐためのロック (アプリ名依存)
			using (SystemLock systemLock = SystemLock.Get(m_StartLockName)) {
				// 登録についてはこの部分に含めておくべきだが、
				// これに更に何か操作を付け加える場合に関しては、
				// サーバーの起動が独立して行われるように、
				// その部分をロックに含めておかないようにしておく。

				m_ServerMessageHandler = new ServerMessageHandler();
				m_ServerMessageHandler.Text = this.m_ServerMessageHandlerName;
				m_ServerMessageHandler.MessageName = m_MessageName;
				m_ServerMessageHandler.Message += new SipcMessageEventHandler(
					this.Handler_Message );

				// イベントハンドラの拡張性を考慮し、
				// イベントハンドラをこの位置から動かさないようにしておくつもり。
				this.OnStarted();
			}
		}

		/// <summary>
		/// サーバーを停止します。
		/// </summary>
		public void Stop() {
			if (m_ServerMessageHandler != null) {
				m_ServerMessageHandler.Close();
				m_ServerMessageHandler = null;
				this.OnStopped();
			}
		}


		/// <summary>
		/// サーバーの唯一的起動。
		/// この名前を持つ先例のサーバが稼動している場合は状況に応じて
		/// 例外を送出する。
		/// </summary>
		/// <param name="force">
		/// true を指定した場合は、 <see cref="Supplanting" />
		/// イベントハンドラを呼び出し、
		/// 現在走っているサーバを強行終了させようとする。
		/// その先例サーバが継続稼働を受諾しない場合には、
		/// <see cref="SipcServerAlreadyExistsException"/>
		/// が送出される。
		///
		/// false を指定した場合は、 <see cref="Supplanting"/>
		/// イベントハンドラは呼び出されず、
		/// 先例サーバが走っている場合は
		/// <see cref="SipcServerAlreadyExistsException"/>
		/// が送出される。
		/// </param>
		/// <exception cref="SipcServerAlreadyExistsException">
		/// 強制実行した場合で、
		/// 先例サーバがその実行を受けつけなかったかった場合、
		/// force が false でサーバが走っている場合。
		/// </exception>
		public void StartSingleton( bool force ) {
			if ( this.IsRunning ) {
				return;
			}

			// サーバを起動するプロセス間で競合する可能性があります。
			// それを防ぐためのロック (アプリ名依存)
			SystemLock systemLock = SystemLock.Get(this.m_StartLockName);
			try {
				// 他のサーバが終了するまで待つ
				if ( ! this.CanStart ) {
					if ( force ) {
						SipcClient client;
						IntPtr ret;
						// 強行起動という意志が達成するまでロックしておく。
	
						do {
							client = new SipcClient(ApplicationName);
							// サーバを止める出来事が失敗した場合は、
							// 通信が回復したり、ロックアプリケーションの停止を訴えるまで、
							// ループを続ける。
							ret = client.Send(SUPPLANT_MESSAGE, "");
						} while( ! IntPtr.Zero.Equals(ret) && ! this.CanStart);
					}
					if (! CanStart) {
						// 多重起動には、ハンドルエラー等
						throw new SipcServerAlreadyExistsException( "既にサーバーが存在するため、新しいサーバーを開始できません。" );
					}
				}
				
				this.Start();
			} finally {
				if ( systemLock != null ) {
					systemLock.Dispose();
				}
			}
		}

		/// <summary>
		/// サーバーが終了しているかどうか
		/// </summary>
		public bool CanStart {
			get {
				SipcClient client = new SipcClient(this.ApplicationName);
				return ( ! client.IsServerAlive );
			}
		}

		#endregion // パブリック メソッド --------------------


		#region メッセージ受信ハンドラ処理 --------------------

		/// <summary>
		/// SIPC サーバのメッセージハンドラがメッセージをキャッチした時に処理されるイベントハンドラ。
		/// プロトコルレベルのシステムメッセージ処理等をここで行う。
		/// </summary>
		/// <param name="sender">メッセージオブジェクト</param>
		/// <param name="e">イベント引数</param>
		private void Handler_Message(object sender, SipcMessageEventArgs e) {
			if (e.Message.MessageName == SUPPLANT_MESSAGE) {
				CancelEventArgs ee = new CancelEventArgs(false);
				this.OnSupplanting(ee);
				// キャンセルしたら実行しない
				if (ee.Cancel) {
					e.Result = IntPtr.Zero;
					return;
				} else {
					this.Stop();
					e.Result = new IntPtr(1);
					return;
				}
			}

			this.OnMessage(e);
		}
		#endregion // メッセージ受信ハンドラ処理 --------------------

		#region イベント処理 --------------------

		/// <summary>
		/// クライアントプログラムからメッセージを受信したときに発生するイベントです。
		/// </summary>
		/// <seealso cref="SipcMessageEventHandler"/>
		/// <seealso cref="SipcMessageEventArgs"/>
		public event SipcMessageEventHandler Message;
		protected void OnMessage(SipcMessageEventArgs e) {
			if(Message != null) {
				Message( this, e );
			}
		}

		/// <summary>
		/// 既に同じ Application 名のサーバが起動している時、
		/// StartSingleton(true) によって、新しいサーバによる強行起動を行いたい時に呼びたす。
		/// 先例のサーバは、自発的シャットダウンか遅延を行うか、
		/// サーバの強行起動を行わなかったという
		/// SipcServerAlreadyExistsException を以て自決する。
		/// </summary>
		/// <seealso cref="SipcMessageEventArgs"/>
		/// <seealso cref="SipcMessageEventHandler"/>
		/// <seealso cref="CancelEventHandler" />
		public event CancelEventHandler Supplanting;
		protected virtual void OnSupplanting(CancelEventArgs e) {
			if (Supplanting != null) {
				Supplanting(this, e);
			}
		}

		public event EventHandler Started;
		protected virtual void OnStarted() {
			if (Started != null) {
				Started(this, EventArgs.Empty);
			}
		}

		public event EventHandler Stopped;
		protected virtual void OnStopped() {
			if (Stopped != null) {
				Stopped(this, EventArgs.Empty);
			}
		}
		#endregion // イベント処理 --------------------

		#region IDisposable メンバ --------------------

		~SipcServer() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			Stop();
		}
		#endregion // IDisposable メンバ --------------------

		#endregion // メソッド --------------------
	}
}
