/*
 * Starts the application: it parses leading "-" options and an optional "/command" with its
 * arguments, then decides under a named start lock whether to run or hand off. If another instance
 * already owns the IPC server, it gets that instance's window handle, brings the window to the
 * front, forwards any command and exits. Otherwise it registers a message handler, starts the
 * server, builds and shows the main form, runs the installer and enters the message loop. XPodSipc
 * lazily creates the server and client objects; on exit, a process sends its PID over a second
 * "shadow" channel so that other running instances can try to take over the server.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Britero.Sipc;
using XPod.GUI.Windows;
namespace XPod.GUI
{
	public class AppEntryPoint
	{
		[STAThread]
		private static void Main_test(string[] args)
		{
			Application.Run(new MainForm());
		}

		[STAThread]
		private static void Main(string[] args)
		{
			try
			{
				ArgCommand command = null;
			
				args = ArgReader.Read(args);

				int i = 0;
				bool endOfOptions = false;

				// Example: ["-ipodhome", "E:\", "/add", "a.mp3"] leaves i at 2, so cmd becomes
				// "add" and cmdargs becomes ["a.mp3"].
				while (!endOfOptions && i < args.Length)
				{
					string arg = args[i];
					if (!arg.StartsWith("-")) break;
					i++;

					// Options are case-insensitive; "--" arrives here as "-" and ends option
					// parsing, so later arguments count as command input even if they start with
					// "-".
					switch (arg.Substring(1).ToLower())
					{
						case "ipodhome":
							if (i >= args.Length) throw new AppArgumentException("-ipodhome の引数がありません。");
							INI.Instance.IPodHome = args[i++];
							break;
						
						case "h":
						case "help":
							Usage(null);
							return;

						case "-":
							endOfOptions = true;
							break;
						default:
							throw new AppArgumentException(arg + " は不正なオプションです。");
					}
				}

				if (i < args.Length)
				{
					// Without a leading "/", the command name stays empty and all remaining
					// arguments become its arguments.
					string cmd = "";
					if (args[i].StartsWith("/")) {
						cmd = args[i++].ToLower().Substring(1);
					}
					
					// Can be zero-length when "/cmd" is the last argument.
					string[] cmdargs = new string[args.Length - i];

					if (cmdargs.Length > 0)
					{
						Array.Copy(args, i, cmdargs, 0, cmdargs.Length);
					}
					
					command = ArgCommand.Get(cmd, cmdargs);
				}
				
				// Held from the CanStart check through server start and form creation, and
				// released in the finally block on every path, including the early return.
				SystemLock startlock = XPodSipc.GetStartLock();
				try 
				{
					// A command always triggers the running-instance check, even when multiple
					// instances are allowed, so that it reaches the running instance.
					if (!INI.Instance.AllowMultiInstance || command != null)
					{
						if (!XPodSipc.GetServer().CanStart)
						{
							SipcClient client = XPodSipc.GetClient();
							// The running instance answers this in Server_Message with its main
							// form's handle.
							IntPtr hwnd = client.Send(XPodSipc.EVENT_GET_HWINDOW, "", false);
							if (hwnd == IntPtr.Zero) {
								throw new ApplicationException("内部エラー: 起動中のウインドウを取得できませんでした。");
							}

							if (WinAPI.IsIconic(hwnd) != 0)
							{
								WinAPI.ShowWindow(hwnd, WinAPI.SW_RESTORE);
							}
							WinAPI.SetForegroundWindow(hwnd);

							if (command != null)
							{
								using (SystemLock cmdlock = XPodSipc.GetCommandLock()) 
								{
									client.Send(XPodSipc.EVENT_DO_COMMAND, command, false);
								}
							}

							// This process ends here without creating a form; the finally block
							// still releases the start lock.
							return;
						}
					}

					// The handler is attached before the server starts, so window-handle requests
					// can be answered.
					XPodSipc.GetServer().Message += new SipcMessageEventHandler(Server_Message);
					XPodSipc.StartServer();
							
					m_MainForm = new MainForm();
					if (command != null)
					{
						m_MainForm.StartUpCommand = command;
					}
					// Creates the form's window while the start lock is still held, before the
					// form is shown.
					m_MainForm.CreateControl();
				}
				finally
				{
					if (startlock != null) startlock.Dispose();
				}
			}
			catch (AppArgumentException e)
			{
				Usage(e.Message);
				return;
			}
			catch (Exception e)
			{
				Common.Error(e);
				return;
			}
			// The form is shown under the same command lock that a forwarding process takes before
			// sending EVENT_DO_COMMAND.
			SystemLock cmdlock2 = XPodSipc.GetCommandLock();
			try {
				m_MainForm.Show();
			} finally {
				if (cmdlock2 != null) cmdlock2.Dispose();
			}
			try
			{
				// Installer failures are ignored, and the message loop still starts.
				XPod.GUI.Install.Installer installer = new XPod.GUI.Install.Installer();
				installer.Install();
			}
			catch (Exception)
			{
			}
			Application.Run(m_MainForm);
		}

		public static MainForm MainForm
		{
			get { return m_MainForm; }
		}

		private static MainForm m_MainForm = null;

		private static void Server_Message(object sender, SipcMessageEventArgs e)
		{
			// Only window-handle requests are answered; if the form does not exist yet, Result is
			// left unset.
			if (e.Message.MessageName == XPodSipc.EVENT_GET_HWINDOW) {
				if (m_MainForm != null) {
					e.Result = m_MainForm.Handle;
				}
				return;
			}
		}
		
		private static void Usage(string errorMessage) 
		{
			StringBuilder sb = new StringBuilder();
			if (errorMessage != null) 
			{
				sb.Append("エラー： ");
				sb.Append(errorMessage);
				sb.Append("\n\n");
			}
			sb.Append(Path.GetFileName(Application.ExecutablePath) + @" [オプション] [[コマンド] [引数]]

  オプション:

    -ipodhome ディレクトリ
        iPod のルートディレクトリを指定します。

  コマンド: 
        起動済みの K/Ki に対するコマンドです。
        （起動していなければ起動します）

    /add ファイル名 ...
        選択中のプレイリスト（または iPod）に曲ファイルを転送します。

    /import ディレクトリ/ファイル名 ...
        インポート画面を開き、ディレクトリ・プレイリストを展開します。
");

			// Help output goes through Common.Info, and argument errors go through Common.Error.
			if (errorMessage != null) {
				Common.Error(sb.ToString());
			} else {
				Common.Info(sb.ToString());
			}
		}
	}

	public class XPodSipc
	{
		public static readonly string EVENT_GET_HWINDOW = "EVENT_GET_HWINDOW";
		public static readonly string EVENT_DO_COMMAND = "EVENT_DO_COMMAND";
		public static readonly string EVENT2_APP_STOPPING = "EVENT2_APP_STOPPING";

		private static readonly string APP_NAME = "k/ki";

		private static readonly string APP_NAME_SHADOW = APP_NAME + ".shadow";
		/// <summary>
		/// Sent in stop notices so that each process can ignore its own.
		/// </summary>
		private static readonly int PID = System.Diagnostics.Process.GetCurrentProcess().Id;

		private static SipcServer m_Server = null;
		private static SipcClient m_Client = null;

		private static SipcServer m_ShadowServer = null;
		private static SipcClient m_ShadowClient = null;

		private XPodSipc()
		{
		}

		public static SystemLock GetStartLock() 
		{
			return SystemLock.Get(@"kki_start_lock");
		}

		public static SystemLock GetCommandLock() 
		{
			return SystemLock.Get(@"kki_command_lock");
		}
		
		public static SipcServer GetServer()
		{
			// On the first call, this also starts the shadow server and hooks application exit, so
			// any process that asks for the server also listens for stop notices.
			if (m_Server == null) 
			{
				StartShadowServer();
				Application.ApplicationExit += new EventHandler(Application_Stopping);
				m_Server = new SipcServer(APP_NAME);
			}
			return m_Server;
		}

		public static void StartServer()
		{
			try 
			{
				// If the server already exists, the exception is swallowed and this instance keeps
				// running without owning it.
				GetServer().StartSingleton(true);
			} 
			catch (SipcServerAlreadyExistsException) {}
		}

		public static SipcClient GetClient()
		{
			if (m_Client == null) 
			{
				m_Client = new SipcClient(APP_NAME);
			}
			return m_Client;
		}

		public static void Application_Stopping(object sender, EventArgs e)
		{
			GetShadowClient().Send(EVENT2_APP_STOPPING, PID, true);
		}

		private static void StartShadowServer()
		{
			if (m_ShadowServer == null)
			{
				m_ShadowServer = new SipcServer(APP_NAME_SHADOW);
				m_ShadowServer.Message += new SipcMessageEventHandler(ShadowServer_Message);
				m_ShadowServer.Start();
			}
		}

		private static SipcClient GetShadowClient()
		{
			if (m_ShadowClient == null)
			{
				m_ShadowClient = new SipcClient(APP_NAME_SHADOW);
			}
			return m_ShadowClient;
		}

		private static void ShadowServer_Message(object sender, SipcMessageEventArgs e)
		{
			// Every shadow-channel message must carry an int, because the data is cast before the
			// name is checked.
			int pid = (int)(e.Message.Data);
			if (e.Message.MessageName == EVENT2_APP_STOPPING && pid != PID)
			{
				try 
				{
					// When another process stops, this one tries to claim the freed server; any
					// failure is ignored.
					if (GetServer().CanStart)
					{
						GetServer().StartSingleton(false);
					}
				} 
				catch (Exception) {}
			}
		}
	}
}
