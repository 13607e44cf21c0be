/*
 * Wraps the Win32 GetDiskFreeSpaceEx call to report the space on the disk holding a given
 * directory. The declaration uses pointers, so the assembly must be compiled with unsafe code
 * enabled.
 */
using System.Runtime.InteropServices;

namespace XPod.Core.Sys
{
	///<summary>MS Windows のディスク情報を取得するクラス</summary>
	class DiskInfo
	{
		// Private コンストラクタ
		private DiskInfo()
		{
			// [Not instanciable]
		}

		// 関数宣言
		[DllImport("Kernel32.dll", EntryPoint = "GetDiskFreeSpaceEx", CharSet = CharSet.Auto, SetLastError = true)]
		private extern static unsafe int GetDiskFreeSpaceEx
			( string directoryName   // ディレクトリ名
			, ulong* lpFreeBytesAvailable  // 呼び出し側が利用できる最大空きバイト数
			, ulong* lpTotalNumberOfBytes  // ディスクの総バイト数
			, ulong* lpTotalNumberOfFreeBytes // ディスク上の総空きバイト数
			);

		///<summary>dir のあるディスクの空き容量と総容量を取得します。</summary>
		public static unsafe void GetFreeSpace(string dir, out ulong availableToCaller, out ulong total, out ulong totalFree)
		{
			ulong a, t, f;
			// A zero return means failure. SetLastError = true in the import is what lets
			// GetLastWin32Error supply the error code for the exception.
			if (GetDiskFreeSpaceEx(dir, &a, &t, &f) == 0)
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
			availableToCaller = a;
			total = t;
			totalFree = f;
		}
	}
}
