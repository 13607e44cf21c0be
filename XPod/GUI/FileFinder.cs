/*
 * Turns a user-chosen path into a list of file paths. Get passes the path through
 * ShellLink.GetTargetFilename and picks a finder. A directory is walked recursively, and .m3u,
 * .pls and .b4s files of any letter case are read as playlists. Any other existing file yields
 * only itself. DoProcess makes the start folder the process-wide current directory while the
 * chosen FindFiles override fills m_Found, so relative entries resolve against that folder;
 * GetResult then copies the list out. The overrides report each path to StartNext before adding it
 * and stop when it returns false.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections;
using Britero.Lib;
using Britero.Lib.WinUtil;

namespace XPod.GUI
{
	/// <summary>
	/// ファイルを検索します。
	/// </summary>
	public class FileFinder : ProcessingBase
	{
		/// <summary>
		/// Absolute form of the constructor's path. The playlist readers open this file rather than
		/// startPath.
		/// </summary>
		private string m_Filename;

		/// <summary>
		/// ファイル名を返します。
		/// </summary>
		public string Filename 
		{
			get 
			{
				return m_Filename;
			}
		}

		/// <summary>
		/// Collects paths across FindFiles calls and is never cleared, so running DoProcess again
		/// appends to the earlier results.
		/// </summary>
		private ArrayList m_Found = new ArrayList();

		#region コンストラクタ

		/// <summary>
		/// ファイル名を指定して、ファイル検索クラスのインスタンスを初期化します。
		/// </summary>
		/// <param name="filename">ディレクトリ名</param>
		protected FileFinder(string filename)
			: base("ファイル検索中", -100)
		{
			// Resolved against the current directory at construction time, so DoProcess changing
			// the current directory later does not move it.
			m_Filename = Path.GetFullPath(filename);
		}

		/// <summary>
		/// 指定されたファイルを基にして、ファイル検索オブジェクトを取得します。
		/// </summary>
		/// <param name="filename">検索開始ファイル名</param>
		/// <returns>ファイル検索オブジェクト</returns>
		public static FileFinder Get(string filename)
		{
			if (filename == null)
				throw EF.ArgumentNullException("filename");

			// The name is resolved first, so the directory test, the existence test and the
			// extension tests all apply to the resolved name.
			filename = ShellLink.GetTargetFilename(filename);
			if (Directory.Exists(filename))
				return new DirectoryFinder(filename);

			if (!File.Exists(filename))
				throw new AppInvalidOperationException("ファイルまたはディレクトリ '" + filename + "' は存在しません。");

			// For example, "Mix.M3U" matches reM3U because of IgnoreCase, while "mix.m3u.txt"
			// matches none of the three and becomes a plain FileFinder.
			if (reM3U.IsMatch(filename))
				return new PlayListReader_M3U(filename);
			if (rePLS.IsMatch(filename))
				return new PlayListReader_PLS(filename);
			if (reB4S.IsMatch(filename))
				return new PlayListReader_B4S(filename);

			return new FileFinder(filename);
		}

		private class DirectoryFinder : FileFinder
		{
			public DirectoryFinder(string filename)
				: base(filename)
			{}

			protected override void FindFiles(string startPath, ref ArrayList ar)
			{
				DirectoryInfo di = new DirectoryInfo(startPath);
				if (!di.Exists)
					return;

				try
				{
					string filename;
					
					// All files of a folder are reported before any of its subfolders is entered,
					// which gives a depth-first order.
					foreach (FileInfo fi in di.GetFiles())
					{
						filename = ShellLink.GetTargetFilename(fi.FullName);
						if (!StartNext(filename))
							return;
						ar.Add(filename);
					}
					foreach (DirectoryInfo subDirectory in di.GetDirectories())
					{
						// A false StartNext inside the nested call returns only from that level,
						// so Canceled is checked here to stop this level's loop as well.
						FindFiles(subDirectory.FullName, ref ar);
						if (Canceled)
							return;
					}

				}
				catch (DirectoryNotFoundException) {}
				catch (IOException) {}
				catch (UnauthorizedAccessException) {}
			}
		}

		private static readonly Regex reM3U = new Regex(@"\.m3u$", RegexOptions.IgnoreCase);

		private class PlayListReader_M3U : FileFinder
		{
			public PlayListReader_M3U(string filename)
				: base(filename)
			{}

			protected override void FindFiles(string startPath, ref ArrayList ar)
			{
				TextReader tr = null;

				try
				{
					Stream file = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
					tr = new StreamReader(file, Encoding.Default);

					string line;
					while ((line = tr.ReadLine()) != null)
					{
						// Only lines whose first character is # are skipped as comment lines.
						if (line.StartsWith("#"))
							continue;
              
						line = line.Trim();
						if (line.Length == 0)
							continue;

						string fullpath = line;
						// Relative entries resolve against the playlist folder, the current
						// directory during DoProcess.
						fullpath = Path.GetFullPath(fullpath);

						// Leaving with break still runs the finally block, which closes the
						// reader.
						if (!StartNext(fullpath))
							break;

						ar.Add(fullpath);
					}
				}
				finally
				{
					if (tr != null)
						tr.Close();
				}
			}
		}

		static readonly private Regex rePLS = new Regex(@"\.pls$", RegexOptions.IgnoreCase);

		/// <summary>
		/// PLSǂݎt@C
		/// </summary>
		private class PlayListReader_PLS : FileFinder
		{
			public PlayListReader_PLS(string filename)
				: base(filename)
			{}

			protected override void FindFiles(string startPath, ref ArrayList ar)
			{
				// The playlist is read as an INI file. Keys File1 to FileN come from the
				// [playlist] section, with N taken from NumberOfEntries, and N defaults to 0,
				// which yields no entries. FileN keys that are empty after Trim are skipped.
				Ini.IniFile iniFile = new Ini.IniFile(Filename);

				Ini.IIniSection playlist = iniFile["playlist"];
				int version = playlist["version"].GetInt32(0);
				int num = playlist["NumberOfEntries"].GetInt32(0);

				for (int i = 1; i <= num; i++)
				{
					string filePath = playlist["File" + i].GetString("").Trim();
					if (filePath.Length > 0)
					{
						string fullPath = Path.GetFullPath(filePath);
						if (!StartNext(fullPath))
							return;
						ar.Add(fullPath);
					}
				}
			}
		}

		private static readonly Regex reB4S = new Regex(@"\.b4s$", RegexOptions.IgnoreCase);

		private class PlayListReader_B4S : FileFinder
		{
			private static readonly Encoding ISO_8859_1 = Encoding.GetEncoding("iso-8859-1");

			public PlayListReader_B4S(string filename)
				: base(filename)
			{}

			protected override void FindFiles(string startPath, ref ArrayList ar)
			{
				Stream stream = null;
				TextReader reader = null;

				try
				{
					stream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
					// ISO-8859-1 maps every byte to exactly one char, so reading cannot fail on
					// any byte sequence.
					reader = new StreamReader(stream, ISO_8859_1);

					XmlDocument doc = new XmlDocument();
					// With no resolver set, the XML loader fetches no external DTDs or entities
					// named in the playlist.
					doc.XmlResolver = null;
					doc.Load(reader);

					foreach (XmlNode n in doc.DocumentElement.SelectNodes("playlist/entry"))
					{
						XmlElement xe = n as XmlElement;
						if (xe == null)
							continue;

						string playstring = xe.GetAttribute("Playstring", "");
						if (playstring == null || playstring.Length == 0)
							continue;

						try
						{
							Uri uri = new Uri(playstring);
							// Only file: URIs are kept. For example, an http stream entry is
							// skipped, and a malformed Playstring is dropped by the
							// UriFormatException catch below.
							if (!uri.IsFile)
								continue;

							string path = uri.LocalPath;
							// GetBytes on ISO-8859-1 restores the raw bytes that were read from
							// the file, and these are then decoded with the system default code
							// page.
							string filename = Encoding.Default.GetString(ISO_8859_1.GetBytes(path));

							if (!StartNext(filename))
								break;

							ar.Add(filename);
						}
						catch (UriFormatException) {}
					}

				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
		}

		#endregion

		#region IProcessing Ƀo

		/// <summary>
		/// vZ܂B
		/// </summary>
		public override void DoProcess()
		{
			// A plain file or playlist uses its containing folder as the base for relative
			// entries.
			string dir = Directory.Exists(Filename) ? 
				Filename : Path.GetDirectoryName(Filename);
			string preCurrentDirectory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try
			{
				// FindFiles is virtual, so the override that Get chose runs here.
				FindFiles(Filename, ref m_Found);
			}
			finally
			{
				Environment.CurrentDirectory = preCurrentDirectory;
			}
		}

		/// <summary>
		/// ʂԂ܂B
		/// </summary>
		/// <returns>ʂ̃t@Co</returns>
		public string[] GetResult()
		{
			// Copies the list into a new string array.
			return (string[]) m_Found.ToArray(typeof(string));
		}

		#endregion

		#region ċAI֐

		protected virtual void FindFiles(string startPath, ref ArrayList ar)
		{
			// Plain-file case: the only result is the file itself, and StartNext is not called.
			ar.Add(Filename);
		}

		#endregion
	}
}
