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
	}
}
