/*
 * Declares the calls for bringing a running window forward: IsIconic reports a minimized window,
 * ShowWindow with SW_RESTORE restores it, and SetForegroundWindow activates it. FormatMessage
 * forwards to the shared Win32Api helper.
 */
using System;
using System.Runtime.InteropServices;

namespace XPod.GUI.Windows
{
	/// <summary>
	/// 起動中のウインドウを前面に出すための API です。
	/// </summary>
	public class WinAPI
	{
		private WinAPI()
		{
		}

		public const int SW_RESTORE = 9;

		[DllImport("user32")]
		public static extern int IsIconic(IntPtr hWnd);

		[DllImport("user32")]
		public static extern int ShowWindow(IntPtr hWnd, int cmdShow);

		[DllImport("user32")]
		public static extern int SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// エラーコードに対応するシステムのメッセージを返します。
		/// </summary>
		public static string FormatMessage(int code)
		{
			return Britero.Lib.WinUtil.Win32Api.FormatMessage(code);
		}
	}
}
