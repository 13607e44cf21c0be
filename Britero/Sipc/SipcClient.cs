using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

using Britero.Lib;
using static Britero.Lib.WinUtil.Win32Api;
using Britero.Sipc.Windows;

namespace Britero.Sipc {

	/// <summary>
	/// SipcClient は用意されたメッセージ名で
	/// サーバーにデータを送信するライブラリです。<br></br>
	/// SIPC(Simple Inter Process Communication) プロトコルは
	/// SendMessage と MemorayMappedFile を組み合わせて 
	/// プロセス間のプライベートなメッセージング。
	/// </summary>
	/// <seealso cref="SipcServer"/>
	/// <seealso cref="SipcController"/>
	/// <seealso cref="SipcMessageEventHandler"/>
	/// <seealso cref="SipcMessageEventArgs"/>
	public class SipcClient {

		#region メンバ変数 --------------------
		/// <summary>
		/// サーバのアプリケーション名を示す文字列。<br></br>
		/// 複数の SipcClient は一つの SipcServer へメッセージを送ることができます。
		/// </summary>
		private string m_ServerApplicationName;
		public string ServerApplicationName {
			get { return this.m_ServerApplicationName; }
		}

		/// <summary>
		/// サーバ側のメッセージハンドラのウィンドウタイトル値を格納します。
		///  `message name' ではありません。自動生成されます。
		/// </summary>
		private readonly string m_HandlerName = null;

		/// <summary>
		/// サーバ側のメッセージ名を格納します。
		/// </summary>
		private readonly string m_MessageName = null;

		/// <summary>
		/// サーバとやり取りするメッセージ ID を格納します。
		/// </summary>
		private readonly int m_MessageId = 0;

		/// <summary>
		/// メモリマップドファイル名の先頭文字列。
		/// </summary>
		private const string MEMORY_MAPPED_FILE_NAME_PREFIX = "SIPC:MMFNAME:";

		/// <summary>
		/// メモリマップドファイル名に付ける連番。
		/// </summary>
		private static int MemoryMappedFileNumber = 0;
		#endregion // メンバ変数 --------------------

		#region メソッド --------------------

		public SipcClient(string serverApplicationName) {
			if (serverApplicationName == null) {
				throw EF.ArgumentNullException("serverApplicationName");
			}
			m_ServerApplicationName = serverApplicationName;
			m_HandlerName = SipcServer.GetHandlerName(this.ServerApplicationName);
			m_MessageName = SipcServer.GetMessageName(this.ServerApplicationName);
			m_MessageId = SipcServer.MessageId(this.ServerApplicationName);
		}

		#region 派生クラス用メソッド --------------------

		/// <summary>
		/// サーバ側が実行中かどうか true/false で返す。
		/// </summary>
		public bool IsServerAlive {
			get {
				return (this.FindServerMessageHandler() != IntPtr.Zero);
			}
		}

		/// <summary>
		/// サーバ側のメッセージハンドラを探して見つけたハンドラの IntPtr を返します。
		/// 見つからない場合は IntPtr.Zero を返します。
		/// </summary>
		protected IntPtr FindServerMessageHandler() {
			return Windowing.FindWindow(null, m_HandlerName);
		}

		/// <summary>
		/// メモリマップドファイル (MemoryMappedFile) の名称を生成します。
		/// このメモリマップドファイル名を元に、
		/// サーバ側で MemoryMappedFile を生成し、クライアントから送られたデータを取得します。
		/// </summary>
		/// <returns>
		/// メモリマップドファイルの名称を返します。
		/// </returns>
		private string GetMemoryMappedFileName() {
			lock(typeof(SipcClient)) {
				StringBuilder name = new StringBuilder();
				name.Append( MEMORY_MAPPED_FILE_NAME_PREFIX );
				name.Append( Process.GetCurrentProcess().Id.ToString() );
				name.Append( ':' );
				name.Append( MemoryMappedFileNumber++.ToString() );
				return name.ToString();
			}
		}

		#endregion // 派生クラス用メソッド --------------------

		#region パブリック メソッド --------------------

		/// <summary>
		/// そこにサーバーがアクティブになっていれば
		/// メッセージを送信します。
		/// </summary>
		/// <param name="data">
		/// 送信するデータ引数<br></br>
		/// このオブジェクトはシリアライズ可能でなければなりません。
		/// </param>
		public IntPtr Send(string messageName, object data) {
			return this.Send( messageName, data, false );
		}

		public IntPtr Send(string messageName, object data, bool broadCast) {
			if (messageName == null) {
				throw EF.ArgumentNullException("messageName");
			}
			if (data == null) {
				throw EF.ArgumentNullException("data");
			}
			IntPtr hWnd;
			
			// ブロードキャストか？
			if( broadCast ) {
				hWnd = Windowing.HWND_BROADCAST;
			}
			else {
				// サーバを探して見つける。
				hWnd = this.FindServerMessageHandler();
				// 見つからない場合
				if (hWnd == IntPtr.Zero) {
					throw new SipcServerNotFoundException("サーバーが見つかりません。");
				}
			}

			MessageData message = new MessageData( m_HandlerName, messageName, data );

			IFormatter formatter = new BinaryFormatter();
			MemoryStream formattedByteData = new MemoryStream( 16384 );
			formatter.Serialize( formattedByteData, message );
			formattedByteData.Flush();
			int dataLength = (int)formattedByteData.Length;
			formattedByteData.Close();
			byte[] byteData = formattedByteData.GetBuffer();
			string mmFileName = this.GetMemoryMappedFileName();

			using (MemoryMappedFile mmFile = new MemoryMappedFile( mmFileName, byteData.Length )) {
				mmFile.Set( byteData );

				// Atom は 配列機構に変えても良いが、
				// 冗長性を見越して Atom のままにしておく。
				using (GlobalAtom mmFileNameAtom = new GlobalAtom( mmFileName ) ) {

					IntPtr result = Windowing.SendMessage(
						hWnd,
						m_MessageId,
						(IntPtr)dataLength,
						mmFileNameAtom.Handle
					);
					return result;
				}
			}
		}
		#endregion // パブリック メソッド --------------------

		#endregion // メソッド --------------------
	}

}
