/*
 * Reads and writes shell shortcut files through the shell's link COM object, keeping each shortcut
 * field in a managed property. The constructor resets the fields and, when a file exists at the
 * link path, loads them from it. Otherwise the object keeps its defaults and Save can create the
 * file. A static constructor picks once whether the wide or the ANSI link interface is used for
 * both reading and writing. Paired helpers translate hot keys and window styles between the
 * shell's numeric forms and the Windows Forms and process enums.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Britero.Lib.WinUtil
{
	/// <summary>
	/// シェルのショートカットを読み書きします。
	/// </summary>
	public class ShellLink
	{
		/// <summary>
		/// Maximum character count passed to each string getter in Load; the buffer is allocated
		/// one larger.
		/// </summary>
		private const int BUF_SIZE = 1024;

		/// <summary>
		/// Set once by the static constructor and read by Load and Save to choose between the wide
		/// and ANSI interfaces.
		/// </summary>
		private static bool m_UseUnicode = false;

		/// <summary>
		/// Matches names ending in ".lnk" in any letter case, such as "App.LNK".
		/// </summary>
		private static Regex reLnk = new Regex(@"\.lnk$", RegexOptions.IgnoreCase);

		//指定の Filename が shell link なら中の Path を返す
		public static string GetTargetFilename(string filename)
		{
			if (filename == null) throw EF.ArgumentNullException("filename");
			// Only names with the link extension are opened; any other name is returned unchanged
			// without touching the file system.
			if (reLnk.IsMatch(filename))
			{
				ShellLink link = new ShellLink(filename);
				// A link that does not exist or has no target leaves TargetPath empty, so the
				// input name is returned instead; a link that exists but cannot be read throws
				// ShellLinkException from the constructor.
				if (0 < link.TargetPath.Length)
					return link.TargetPath;
				else
					return filename;
			}
			return filename;
		}

		static ShellLink()
		{
			try
			{
				ShellUtil.IShellLinkW l = null;
				try
				{
					// The cast succeeds only if the link object supports the wide interface; if
					// creation or the cast throws, the catch below falls back to ANSI.
					l = (ShellUtil.IShellLinkW)new ShellUtil.ShellLink();
					m_UseUnicode = true;
				}
				finally
				{
					if (l != null) Marshal.ReleaseComObject(l);
				}
			}
			catch (Exception)
			{
				m_UseUnicode = false;
			}
		}

		#region プロパティ

		private string m_LinkPath = null;

		/// <summary>
		/// ショートカットのパスを取得または設定します。
		/// </summary>
		public string LinkPath
		{
			get {return m_LinkPath;}
			set
			{
				// Null is stored as an empty string, so callers never read null from the string
				// properties once the constructor has run.
				if (value == null) value = "";
				m_LinkPath = value;
			}
		}

		private string m_TargetPath = "";

		/// <summary>
		/// ショートカット先のパスを取得または設定します。
		/// </summary>
		public string TargetPath
		{
			get {return m_TargetPath;}
			set
			{
				if (value == null) value = "";
				m_TargetPath = value;
			}
		}

		private string m_Arguments = "";

		/// <summary>
		/// ショートカット先への引数を取得または設定します。
		/// </summary>
		public string Arguments
		{
			get {return m_Arguments;}
			set
			{
				if (value == null) value = "";
				m_Arguments = value;
			}
		}

		private Keys m_HotKey = Keys.None;

		/// <summary>
		/// ショートカットキーを取得または設定します。
		/// </summary>
		public Keys HotKey
		{
			get {return m_HotKey;}
			set {m_HotKey = value;}
		}

		private string m_Description = "";

		/// <summary>
		/// ショートカットの説明を取得または設定します。
		/// </summary>
		public string Description
		{
			get {return m_Description;}
			set
			{
				if (value == null) value = "";
				m_Description = value;
			}
		}

		private int m_IconIndex = 0;

		/// <summary>
		/// アイコンのインデックスを取得または設定します。
		/// </summary>
		public int IconIndex
		{
			get {return m_IconIndex;}
			set
			{
				// Negative indexes are clamped, so a value of -3 is stored as 0.
				if (value < 0) value = 0;
				m_IconIndex = value;
			}
		}

		private string m_IconFilePath = "";

		/// <summary>
		/// アイコンの含まれているファイルのパスを取得または設定します。
		/// </summary>
		public string IconFilePath
		{
			get {return m_IconFilePath;}
			set
			{
				if (value == null) value = "";
				m_IconFilePath = value;
			}
		}

		private ProcessWindowStyle m_WindowStyle = ProcessWindowStyle.Normal;

		/// <summary>
		/// ShowWindow 関数で使用されるウィンドウの状態を取得または設定します。
		/// </summary>
		public ProcessWindowStyle WindowStyle
		{
			get {return m_WindowStyle;}
			set {m_WindowStyle = value;}
		}

		private string m_WorkingDirectory = "";

		/// <summary>
		/// ショートカット先を実行する時の現在のディレクトリを取得または設定しま す。
		/// </summary>
		public string WorkingDirectory
		{
			get {return m_WorkingDirectory;}
			set
			{
				if (value == null) value = "";
				m_WorkingDirectory = value;
			}
		}

		#endregion

		#region メソッド

		/// <summary>
		/// <see cref="ShellLink"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		public ShellLink(string linkPath)
		{
			if (linkPath == null) throw EF.ArgumentNullException("linkPath");
			m_LinkPath = linkPath;
			// Reset runs first so that a path with no file still yields empty, default fields.
			Reset();
			if (File.Exists(LinkPath))
				Load();
		}

		/// <summary>
		/// ショートカットの内容を含まないデフォルト値に設定します。
		/// </summary>
		/// <summary>
		/// The link's hot key holds the key code in its low byte and the modifiers in its high
		/// byte (1 Shift, 2 Ctrl, 4 Alt).
		/// </summary>
		private static Keys ToKeys(short hotKey)
		{
			// For example 0x0241 gives Keys.A (0x41) combined with Keys.Control from bit 0x200.
			Keys keys = (Keys)(hotKey & 0xFF);
			if ((hotKey & 0x100) != 0) keys |= Keys.Shift;
			if ((hotKey & 0x200) != 0) keys |= Keys.Control;
			if ((hotKey & 0x400) != 0) keys |= Keys.Alt;
			return keys;
		}

		private static short ToHotKey(Keys keys)
		{
			// Only the key code's low byte is kept and the three modifiers are packed above it;
			// Keys.F5 | Keys.Shift gives 0x74 | 0x100 = 0x174.
			int hotKey = (int)(keys & Keys.KeyCode) & 0xFF;
			if ((keys & Keys.Shift) != 0) hotKey |= 0x100;
			if ((keys & Keys.Control) != 0) hotKey |= 0x200;
			if ((keys & Keys.Alt) != 0) hotKey |= 0x400;
			return (short)hotKey;
		}

		/// <summary>
		/// The link's show command is an SW_ code: 0 hide, 1 normal, 3 maximized, 2 and 7
		/// minimized.
		/// </summary>
		private static ProcessWindowStyle ToWindowStyle(int showCmd)
		{
			switch (showCmd)
			{
				case 0: return ProcessWindowStyle.Hidden;
				// Show command 6 is also read as minimized; any value not listed falls to Normal.
				case 2: case 6: case 7: return ProcessWindowStyle.Minimized;
				case 3: return ProcessWindowStyle.Maximized;
				default: return ProcessWindowStyle.Normal;
			}
		}

		private static int ToShowCmd(ProcessWindowStyle style)
		{
			switch (style)
			{
				case ProcessWindowStyle.Hidden: return 0;
				// Minimized is always written as 7, so a link read with 2 or 6 is saved back as 7.
				case ProcessWindowStyle.Minimized: return 7;
				case ProcessWindowStyle.Maximized: return 3;
				// Normal and any other style are written as 1.
				default: return 1;
			}
		}

		private void Reset()
		{
			m_TargetPath = "";
			m_Arguments = "";
			m_HotKey = Keys.None;
			m_Description = "";
			m_IconIndex = 0;
			m_IconFilePath = "";
			m_WindowStyle = ProcessWindowStyle.Normal;
			m_WorkingDirectory = "";
		}

		/// <summary>
		/// ショートカットの内容を読み込みます。
		/// </summary>
		private void Load()
		{
			// One buffer is reused for every string field and cleared before each getter fills it.
			StringBuilder tempBuf = new StringBuilder(BUF_SIZE + 1);
			try
			{
				Reset();
				ShellUtil.ShellLink link = null;
				try
				{
					link = new ShellUtil.ShellLink();
					ShellUtil.IPersistFile linkPF = (ShellUtil.IPersistFile)link;
					// The file is opened read-only; all getters below read from this loaded
					// object.
					linkPF.Load(LinkPath, Win32Api.STGM_READ);
					if (m_UseUnicode)
					{
						ShellUtil.IShellLinkW linkW = (ShellUtil.IShellLinkW)link;
						tempBuf.Remove(0, tempBuf.Length);
						linkW.GetArguments(tempBuf, BUF_SIZE);
						Arguments = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						linkW.GetDescription(tempBuf, BUF_SIZE);
						Description = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						linkW.GetWorkingDirectory(tempBuf, BUF_SIZE);
						WorkingDirectory = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						// No find-data structure is requested and flags are zero, so only the path
						// text is returned.
						linkW.GetPath(tempBuf, BUF_SIZE, IntPtr.Zero, 0);
						TargetPath = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						int iconIndex;
						linkW.GetIconLocation(tempBuf, BUF_SIZE, out iconIndex);
						IconFilePath = tempBuf.ToString();
						// Assigning through the properties applies their rules: null strings
						// become empty and a negative index becomes 0.
						IconIndex = iconIndex;
						short hotKey;
						linkW.GetHotkey(out hotKey);
						HotKey = ToKeys(hotKey);
						int winStyle;
						linkW.GetShowCmd(out winStyle);
						WindowStyle = ToWindowStyle(winStyle);
					}
					else
					{
						ShellUtil.IShellLinkA linkA = (ShellUtil.IShellLinkA)link;
						tempBuf.Remove(0, tempBuf.Length);
						linkA.GetArguments(tempBuf, BUF_SIZE);
						Arguments = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						linkA.GetDescription(tempBuf, BUF_SIZE);
						Description = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						linkA.GetWorkingDirectory(tempBuf, BUF_SIZE);
						WorkingDirectory = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						linkA.GetPath(tempBuf, BUF_SIZE, IntPtr.Zero, 0);
						TargetPath = tempBuf.ToString();
						tempBuf.Remove(0, tempBuf.Length);
						int iconIndex;
						linkA.GetIconLocation(tempBuf, BUF_SIZE, out iconIndex);
						IconFilePath = tempBuf.ToString();
						IconIndex = iconIndex;
						short hotKey;
						linkA.GetHotkey(out hotKey);
						HotKey = ToKeys(hotKey);
						int winStyle;
						linkA.GetShowCmd(out winStyle);
						WindowStyle = ToWindowStyle(winStyle);
					}
				}
				finally
				{
					if (link != null) Marshal.ReleaseComObject(link);
					link = null;
				}
			}
			catch(Exception e)
			{
				// Clearing again means a failed load leaves default fields rather than a mix of
				// old and partly read values.
				Reset();
				throw new ShellLinkException(string.Format("ショートカット '{0}' を読み込みできません。",
					LinkPath), e);
			}
		}

		/// <summary>
		/// アイコンを取得します。
		/// </summary>
		/// <returns>アイコンを返します。</returns>
		public Icon GetIcon()
		{
			IntPtr iconHandle;
			IntPtr hinst;
			// The module instance handle of this assembly is the handle passed to the icon
			// extraction call.
			hinst = Marshal.GetHINSTANCE(this.GetType().Module);
			iconHandle = ShellUtil.ExtractIcon(hinst, IconFilePath, IconIndex);
			if (iconHandle == IntPtr.Zero)
				return null;
			Icon buf;
			Icon icon;
			try
			{
				buf = Icon.FromHandle(iconHandle);
				// The clone is made so the returned Icon stays usable after the native handle is
				// destroyed in the finally block.
				icon = (Icon)buf.Clone();
				buf.Dispose();
			}
			finally
			{
				// Runs whether or not wrapping succeeded, so the extracted handle is released on
				// both paths.
				ShellUtil.DestroyIcon(iconHandle);
			}
			return icon;
		}

		/// <summary>
		/// ショートカットの内容を保存します。
		/// </summary>
		public void Save()
		{
			try
			{
				ShellUtil.ShellLink link = null;
				try
				{
					// A fresh link object is built each time, so only the current property values
					// are written, not anything from the file on disk.
					link = new ShellUtil.ShellLink();
					ShellUtil.IPersistFile linkPF = (ShellUtil.IPersistFile)link;
					if (m_UseUnicode)
					{
						ShellUtil.IShellLinkW linkW = (ShellUtil.IShellLinkW)link;
						linkW.SetArguments(Arguments);
						linkW.SetDescription(Description);
						linkW.SetHotkey(ToHotKey(HotKey));
						linkW.SetIconLocation(IconFilePath, IconIndex);
						linkW.SetPath(TargetPath);
						linkW.SetShowCmd(ToShowCmd(WindowStyle));
						linkW.SetWorkingDirectory(WorkingDirectory);
					}
					else
					{
						ShellUtil.IShellLinkA linkA = (ShellUtil.IShellLinkA)link;
						linkA.SetArguments(Arguments);
						linkA.SetDescription(Description);
						linkA.SetHotkey(ToHotKey(HotKey));
						linkA.SetIconLocation(IconFilePath, IconIndex);
						linkA.SetPath(TargetPath);
						linkA.SetShowCmd(ToShowCmd(WindowStyle));
						linkA.SetWorkingDirectory(WorkingDirectory);
					}
					// Writes all fields set above to LinkPath, overwriting any existing file at
					// that path.
					linkPF.Save(LinkPath, true);
				}
				finally
				{
					if (link != null) Marshal.ReleaseComObject(link);
					link = null;
				}
			}
			catch(Exception e)
			{
				throw new ShellLinkException(string.Format(
					"ショートカット '{0}' を書き込みできません。", LinkPath), e);
			}
		}
		#endregion
	}
}
