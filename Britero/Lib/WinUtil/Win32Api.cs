/*
 * Collects raw Win32 declarations with thin wrappers: constants, handle and global-memory calls,
 * string copies into raw memory, window lookup and messaging in Windowing, and GlobalAtom, which
 * owns one global atom. An atom maps a string to a 16-bit number that any process can resolve back
 * to the string.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Britero.Lib.WinUtil
{
	/// <summary>
	/// Win32 API の宣言とラッパです。
	/// </summary>
	public class Win32Api
	{
		private Win32Api()
		{
		}

		public const int MAX_PATH = 260;
		public const int STGM_READ = 0x00000000;
		/// <summary>
		/// This is the value Win32 returns for a failed handle, and the hFile value that asks
		/// CreateFileMapping for memory backed by the paging file.
		/// </summary>
		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		/// <summary>
		/// エラーコードに対応するシステムのメッセージを返します。
		/// </summary>
		public static string FormatMessage(int code)
		{
			// Win32Exception looks the code up in the system message table, so this returns the
			// same localized text the exception carries.
			return new Win32Exception(code).Message;
		}

		[DllImport("kernel32", SetLastError=true)]
		public static extern int CloseHandle(IntPtr handle);

		[DllImport("kernel32", SetLastError=true)]
		public static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32", SetLastError=true)]
		public static extern int GlobalUnlock(IntPtr hMem);

		/// <summary>
		/// Copies src and its terminating null into dest, which must be writable and large enough,
		/// for example a block locked with GlobalLock.
		/// </summary>
		[DllImport("kernel32", CharSet=CharSet.Unicode)]
		public static extern IntPtr lstrcpyW(IntPtr dest, string src);

		[DllImport("kernel32", CharSet=CharSet.Ansi)]
		public static extern IntPtr lstrcpyA(IntPtr dest, string src);

		/// <summary>
		/// ウインドウとメッセージの API です。
		/// </summary>
		public class Windowing
		{
			private Windowing()
			{
			}

			public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

			[StructLayout(LayoutKind.Sequential)]
			public struct MSG
			{
				public IntPtr hwnd;
				public int message;
				public IntPtr wParam;
				public IntPtr lParam;
				public int time;
				public int ptX;
				public int ptY;
			}

			[DllImport("user32", CharSet=CharSet.Auto)]
			public static extern IntPtr FindWindow(string className, string windowName);

			[DllImport("user32", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern int RegisterWindowMessage(string message);

			[DllImport("user32", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

			[DllImport("user32", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern IntPtr PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

			[DllImport("user32", CharSet=CharSet.Auto)]
			public static extern int GetMessage(ref MSG msg, IntPtr hWnd, int filterMin, int filterMax);

			[DllImport("user32")]
			public static extern bool IsWindowUnicode(IntPtr hWnd);
		}

		/// <summary>
		/// グローバルアトムです。Dispose で削除します (deleteOnDispose が false なら受け手が削除します)。
		/// </summary>
		public class GlobalAtom : IDisposable
		{
			[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
			private static extern ushort GlobalAddAtom(string name);

			[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
			private static extern int GlobalGetAtomName(ushort atom, StringBuilder buffer, int size);

			[DllImport("kernel32", SetLastError=true)]
			private static extern ushort GlobalDeleteAtom(ushort atom);

			private IntPtr m_Handle;
			private readonly bool m_DeleteOnDispose;

			public GlobalAtom(string name) : this(name, true)
			{
			}

			public GlobalAtom(string name, bool deleteOnDispose)
			{
				if (name == null) throw EF.ArgumentNullException("name");
				ushort atom = GlobalAddAtom(name);
				// Zero from GlobalAddAtom means failure, and SetLastError makes the Win32 error
				// readable here.
				if (atom == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
				// The 16-bit atom is stored widened to IntPtr, the type message parameters use;
				// GetName and Delete narrow it back.
				m_Handle = (IntPtr)atom;
				m_DeleteOnDispose = deleteOnDispose;
			}

			public IntPtr Handle
			{
				get { return m_Handle; }
			}

			public static string GetName(IntPtr atom)
			{
				StringBuilder buf = new StringBuilder(256);
				if (GlobalGetAtomName((ushort)(int)atom, buf, buf.Capacity) == 0)
					throw new Win32Exception(Marshal.GetLastWin32Error());
				return buf.ToString();
			}

			public static void Delete(IntPtr atom)
			{
				GlobalDeleteAtom((ushort)(int)atom);
			}

			public void Dispose()
			{
				// Clearing the handle means a second Dispose deletes nothing.
				if (m_DeleteOnDispose && m_Handle != IntPtr.Zero)
					Delete(m_Handle);
				m_Handle = IntPtr.Zero;
			}
		}
	}
}
