/*
 * Wraps a raw window handle for lookup and synchronous messaging; WinUtil holds the WM_COMMAND
 * constant.
 */
using System;

namespace Britero.Lib.WinUtil
{
	/// <summary>
	/// ウインドウハンドルのラッパです。
	/// </summary>
	public class Win32Window
	{
		private readonly IntPtr m_Handle;

		public Win32Window(IntPtr handle)
		{
			m_Handle = handle;
		}

		/// <summary>
		/// クラス名とタイトルでウインドウを探します。見つからなければ Handle は IntPtr.Zero です。
		/// </summary>
		public static Win32Window FindWindow(string className, string windowName)
		{
			return new Win32Window(Win32Api.Windowing.FindWindow(className, windowName));
		}

		public IntPtr Handle
		{
			get { return m_Handle; }
		}

		public IntPtr SendMessage(int msg, IntPtr wParam, IntPtr lParam)
		{
			// SendMessage does not return until the target window has processed the message, and
			// its return value is passed through unchanged.
			return Win32Api.Windowing.SendMessage(m_Handle, msg, wParam, lParam);
		}
	}

	/// <summary>
	/// ウインドウメッセージの定数です。
	/// </summary>
	public class WinUtil
	{
		private WinUtil()
		{
		}

		public const int WM_COMMAND = 0x0111;
	}
}
