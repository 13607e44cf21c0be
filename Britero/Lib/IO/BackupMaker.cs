/*
 * Rotates numbered backup copies of one file: each call puts a fresh copy at generation 1 and
 * shifts older copies up, dropping the one past the limit.
 */
using System.IO;

namespace Britero.Lib.IO
{
	/// <summary>
	/// 世代付きのバックアップを作成します。
	/// </summary>
	public sealed class BackupMaker
	{
		private BackupMaker()
		{
		}

		/// <summary>
		/// file を file.1{suffix} にコピーします。それまでの file.N{suffix} は file.(N+1){suffix} に送られ、
		/// generations を越えた世代は削除されます。
		/// </summary>
		public static void MakeBackup(string file, string suffix, int generations)
		{
			if (file == null)
				throw EF.ArgumentNullException("file");
			if (generations <= 0 || ! File.Exists(file))
				return;
			File.Delete(BackupName(file, suffix, generations));
			// Working downward frees each target before it is used: with 3 generations, .3 is
			// deleted, .2 becomes .3, .1 becomes .2, and then the copy lands on .1.
			for (int i = generations - 1; i >= 1; i--)
			{
				if (File.Exists(BackupName(file, suffix, i)))
					File.Move(BackupName(file, suffix, i), BackupName(file, suffix, i + 1));
			}
			File.Copy(file, BackupName(file, suffix, 1));
		}

		private static string BackupName(string file, string suffix, int generation)
		{
			return file + "." + generation + suffix;
		}
	}
}
