/*
 * Creates a directory together with any missing parents and rejects a null path; an existing
 * directory is left as it is.
 */
using System.IO;

namespace Britero.Lib.IO
{
	/// <summary>
	/// ファイル操作のユーティリティです。
	/// </summary>
	public sealed class FileUtil
	{
		private FileUtil()
		{
		}

		/// <summary>
		/// ディレクトリを親ディレクトリも含めて作成します。
		/// </summary>
		public static void BuildDirectory(string path)
		{
			if (path == null)
				throw EF.ArgumentNullException("path");
			Directory.CreateDirectory(path);
		}
	}
}
