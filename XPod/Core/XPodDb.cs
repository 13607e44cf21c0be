/*
 * Manages an iPod's music database from its root folder. Open creates the music, trash and
 * database folders and backs up the binary iTunesDB. It then reads that file into the Songs and
 * PlayLists collections and applies extra per-song MPEG data from an XML side file through
 * XPodDbManager. Write rebuilds the whole binary record tree from those collections and rewrites
 * the side file. Close writes only when Saved is false, then CleanUp releases the stream and the
 * file watcher and swaps in empty collections. A non-null iTunesDB stream marks the database as
 * open, and a watcher on the music folder rescans a song's tags when its file changes.
 */
using System;
using System.IO;
using System.Collections;
using Britero.Lib;
using Britero.Lib.IO;


using System.Xml;
using System.Text;

using XPod.Core.ITunesDb;
using XPod.Core.Sys;

namespace XPod.Core
{
	public class XPodDb
	{
		/// <summary>
		/// Separator used in iPod-side file names, which CopyMusicFileFromLocal builds in the form
		/// ":iPod_Control:Music:F03:name.mp3".
		/// </summary>
		public const char IPOD_PATH_SEPARATOR_CHAR = ':';

		/// <summary>
		/// Relative to the iPod root; the constructor joins these to the full root path.
		/// </summary>
		static readonly string ITUNES_DB_PATH	= "iPod_Control" + Path.DirectorySeparatorChar + "iTunes" + Path.DirectorySeparatorChar + "iTunesDB";
		static readonly string MUSIC_ROOT_PATH	= "iPod_Control" + Path.DirectorySeparatorChar + "Music";
		static readonly string TRASH_PATH		= "iPod_Control" + Path.DirectorySeparatorChar + "Trash";
		/// <summary>
		/// Appended to the full iTunesDB path to name the text dump written after each read.
		/// </summary>
		static readonly string DUMPFILE_SUFFIX	= "_dump.txt";
		static readonly string XPOD_DB_PATH		= "iPod_Control" + Path.DirectorySeparatorChar + "iTunes" + Path.DirectorySeparatorChar + "XPodDB";
		/// <summary>
		/// Matches any extension starting with "mp", such as .mp3 or .mp4.
		/// </summary>
		static readonly string WATCHER_FILTER	= "*.mp*";
		

		/// <summary>
		/// Twenty music subfolders. Open creates any that are missing and marks them hidden, and
		/// CopyMusicFileFromLocal spreads new files across them.
		/// </summary>
		static readonly string[] MUSIC_SUBPATHS	= new string[] {
																"F00",
																"F01",
																"F02",
																"F03",
																"F04",
																"F05",
																"F06",
																"F07",
																"F08",
																"F09",
																"F10",
																"F11",
																"F12",
																"F13",
																"F14",
																"F15",
																"F16",
																"F17",
																"F18",
																"F19",
																};
		/// <summary>
		/// Characters dropped from trash file names in RemoveSongFile, on top of control characters
		/// and Path.InvalidPathChars.
		/// </summary>
		static readonly char[] InvalidPathChars = new char[]{
																'\\',
																'/',
																':',
																',',
																';',
																'*',
																'?',
																'"',
																'<',
																'>',
																'|',
															};


		private string				m_IPodHome;
		private string				m_ITunesDbFilename;
		/// <summary>
		/// Null while closed and non-null while open; CheckOpened, CheckClosed, Close and CleanUp
		/// all test this field.
		/// </summary>
		private FileStream			m_ITunesDbStream;
		private string				m_TrashPath;
		private string				m_MusicRootPath;
		/// <summary>
		/// Filled only by Open, so it stays null until the first Open and CopyMusicFileFromLocal
		/// needs an open database.
		/// </summary>
		private string[]			m_MusicPaths;
		private string				m_XPodDbFilename;

		/// <summary>
		/// Defaults to the system default encoding; the property setter rejects null.
		/// </summary>
		private System.Text.Encoding	m_Mp3Id3v1Encoding = Encoding.Default;
		/// <summary>
		/// Unlike the ID3v1 encoding, null is accepted here.
		/// </summary>
		private System.Text.Encoding	m_Mp3Id3v2NotUnicodeEncoding = null;

		private Songs				m_Songs;
		private PlayLists			m_PlayLists;
		private IId3V1GenreManager	m_GenreManager;


		private bool				m_Saved;
		private int					m_NumberOfBackups;
		private FileSystemWatcher	m_SongWatcher = null;
		private bool				m_WatchSongFiles = true;
		private System.ComponentModel.ISynchronizeInvoke	m_SynchronizingObject = null;

		/// <summary>
		/// True by default, so RemoveSongFile moves files into the trash folder instead of deleting
		/// them.
		/// </summary>
		private bool				m_DontDeleteFiles = true;

		private SongFinder.FindOptions	m_SongFinderOptions = SongFinder.FindOptions.None;
		/// <summary>
		/// Built lazily by GetSongFinder and dropped whenever SongFinderOptions changes.
		/// </summary>
		private SongFinder				m_SongFinder = null;





		#region Properties
		/// <summary>
		/// iPod のルートフォルダです。
		/// </summary>
		public string IPodHome
		{
			get
			{
				return m_IPodHome;
			}
		}
		public string TrashPath
		{
			get
			{
				return m_TrashPath;
			}
		}

		/// <summary>
		/// iTunesDB へのフルパスファイル名です。
		/// </summary>
		protected string ITunesDbFilename
		{
			get
			{
				return m_ITunesDbFilename;
			}
		}

		/// <summary>
		/// iTunesDB ファイルを開いているストリームです。
		/// </summary>
		protected FileStream ITunesDbStream
		{
			get
			{
				return m_ITunesDbStream;
			}
		}

		protected string XPodDbFilename
		{
			get
			{
				return m_XPodDbFilename;
			}
		}

		protected string MusicRootPath
		{
			get
			{
				return m_MusicRootPath;
			}
		}

		protected string[] MusicPaths
		{
			get
			{
				return m_MusicPaths;
			}
		}


		public System.Text.Encoding Mp3Id3v1Encoding
		{
			get
			{
				return m_Mp3Id3v1Encoding;
			}
			set
			{
				if (value == null)
					throw EF.ArgumentNullException("value");
				m_Mp3Id3v1Encoding = value;
			}
		}
		public System.Text.Encoding Mp3Id3v2NotUnicodeEncoding
		{
			get
			{
				return m_Mp3Id3v2NotUnicodeEncoding;
			}
			set
			{
				m_Mp3Id3v2NotUnicodeEncoding = value;
			}
		}


		/// <summary>
		/// 曲のコレクションです。
		/// </summary>
		public Songs Songs
		{
			get
			{
				return m_Songs;
			}
		}

		/// <summary>
		/// プレイリストのコレクションです。
		/// </summary>
		public PlayLists PlayLists
		{
			get
			{
				return m_PlayLists;
			}
		}

		/// <summary>
		/// ジャンルマネージャーです。
		/// </summary>
		public IId3V1GenreManager GenreManager
		{
			get
			{
				return m_GenreManager;
			}
		}

		/// <summary>
		/// 現在の状態が保存されているかどうかを取得または設定します。
		/// </summary>
		public bool Saved
		{
			get
			{
				return m_Saved;
			}
			set
			{
				m_Saved = value;
			}
		}

		/// <summary>
		/// iTunesDB のバックアップを、何世代残すかを取得または設定します。
		/// </summary>
		public int NumberOfBackups
		{
			get
			{
				return m_NumberOfBackups;
			}
			set
			{
				// Values below 1 are raised to 1, so 0 or -3 still keeps one backup generation.
				if (value < 1)
					value = 1;
				m_NumberOfBackups = value;
			}
		}

		public bool WatchSongFiles
		{
			get
			{
				return m_WatchSongFiles;
			}
			set
			{
				m_WatchSongFiles = value;
				// The watcher only exists between Open and CleanUp; otherwise the value is stored
				// and CreateSongWatcher applies it later.
				if (m_SongWatcher != null)
					m_SongWatcher.EnableRaisingEvents = m_WatchSongFiles;
			}
		}

		/// <summary>
		/// Song file changes are handled on this object's thread, so they do not race the
		/// thread that uses the database. Set it before Open.
		/// </summary>
		public System.ComponentModel.ISynchronizeInvoke SynchronizingObject
		{
			get
			{
				return m_SynchronizingObject;
			}
			set
			{
				m_SynchronizingObject = value;
			}
		}

		public bool DontDeleteFiles
		{
			get
			{
				return m_DontDeleteFiles;
			}
			set
			{
				m_DontDeleteFiles = value;
			}
		}

		public SongFinder.FindOptions SongFinderOptions
		{
			get
			{
				return m_SongFinderOptions;
			}
			set
			{
				m_SongFinderOptions = value;
				// Dropping the cached finder makes the next GetSongFinder call build one with the
				// new options.
				m_SongFinder = null;
			}
		}

		/// <summary>
		/// Creates the finder on first use from the current options and returns the same instance
		/// until the options change.
		/// </summary>
		public SongFinder GetSongFinder()
		{
			if (m_SongFinder == null)
				m_SongFinder = SongFinder.Get(m_SongFinderOptions);
			return m_SongFinder;
		}


		#endregion

		#region Events

		public event XPodProgressEventHandler	Progress;
		public event XPodSongEventHandler		SongPropertyChanged;

		protected virtual void OnProgress(XPodProgressEventArgs e)
		{
			if (Progress != null)
				Progress(this, e);
		}
		protected virtual void OnSongPropertyChanged(XPodSongEventArgs e)
		{
			if (SongPropertyChanged != null)
				SongPropertyChanged(this, e);
		}

		#endregion


		/// <summary>
		/// Only constructs the object; the caller must still call Open before reading or writing.
		/// </summary>
		public static XPodDb CreateDbFromXPod(string iPodRoot, IId3V1GenreManager genreManager, int numOfBackups)
		{
			XPodDb tmp = new XPodDb(iPodRoot, genreManager, numOfBackups);
			return tmp;
		}


		/// <summary>
		/// Validates the arguments, resolves the root to a full path and derives every file and
		/// folder path. It touches no files apart from checking that the root exists.
		/// </summary>
		protected XPodDb(string iPodRoot, IId3V1GenreManager genreManager, int numOfBackups)
		{
			if (iPodRoot == null)
				throw EF.ArgumentNullException ("iPodRoot");
			if (genreManager == null)
				throw EF.ArgumentNullException ("genreManager");
			if (!Directory.Exists(iPodRoot))
				throw new IOException(string.Format("ディレクトリ '{0}' が見つかりません。", iPodRoot));

			m_IPodHome	= Path.GetFullPath(iPodRoot);
			m_GenreManager = genreManager;
			// Goes through the property so the minimum of one backup is enforced.
			this.NumberOfBackups = numOfBackups;

			m_ITunesDbFilename = Path.Combine(m_IPodHome, ITUNES_DB_PATH);
			m_XPodDbFilename = Path.Combine(m_IPodHome, XPOD_DB_PATH);
			m_MusicRootPath = Path.Combine(m_IPodHome, MUSIC_ROOT_PATH);
			m_TrashPath = Path.Combine(m_IPodHome, TRASH_PATH);
			m_Songs = new Songs(this);
			m_PlayLists = new PlayLists(this);
		}

		private void CreateSongWatcher()
		{
			// Watches the whole music tree for last-write changes. When SynchronizingObject is
			// set, the Changed events are marshalled onto that object's thread.
			m_SongWatcher = new FileSystemWatcher(this.MusicRootPath, WATCHER_FILTER);
			m_SongWatcher.EnableRaisingEvents				= false;
			m_SongWatcher.IncludeSubdirectories				= true;
			m_SongWatcher.EnableRaisingEvents				= this.WatchSongFiles;
			m_SongWatcher.NotifyFilter						= NotifyFilters.LastWrite;
			m_SongWatcher.SynchronizingObject				= this.SynchronizingObject;
			m_SongWatcher.Changed							+= new FileSystemEventHandler(SongFile_Changed);
		}
		

		/// <summary>
		/// Throws when the database is not open; Write calls this first.
		/// </summary>
		private void CheckClosed()
		{
			if (m_ITunesDbStream == null)
			{
				Exception ex = new XPodDbAlreadyClosedException();
				throw ex;
			}
		}
		
		/// <summary>
		/// Throws when the database is already open, so Open cannot run twice without a Close in
		/// between.
		/// </summary>
		private void CheckOpened()
		{
			if (m_ITunesDbStream != null)
			{
				Exception ex = new XPodDbAlreadyOpenedException();
				throw ex;
			}
		}
		
		/// <summary>
		/// iPod がこのシステムから利用可能で、管理下にあるかを示す値を取得します。
		/// </summary>
		public bool IsIPodExists
		{
			get
			{
				// Only checks that the iTunesDB file exists under the root; it does not need the
				// database to be open.
				return File.Exists(ITunesDbFilename);
			}
		}
		
		#region Open
		/// <summary>
		/// XPodDB から曲、プレイリスト情報を取得します。
		/// </summary>
		public void Open()
		{
			// Must run while closed. On success the stream stays open with FileShare.None until
			// Close.
			CheckOpened();

			XPodProgressEventArgs ev = new XPodProgressEventArgs("iPod に接続しています...");
			OnProgress(ev);
			// The innermost handler wraps any non-XPod exception in an XPodException. The middle
			// one runs CleanUp on any failure, releasing a half-opened stream or watcher and
			// emptying the collections. The finally always sends the empty progress event.
			try
			{
				try
				{
					try
					{
						#region folder setup

						if (!Directory.Exists(this.IPodHome))
							throw new XPodInvalidOperationException(string.Format("ディレクトリ '{0}' が見つかりません。", this.IPodHome));
						// Makes sure the music root, trash and iTunes folders exist before any
						// file is opened.
						string[] paths = new string[] {
														  m_MusicRootPath,
														  m_TrashPath,
														  Path.GetDirectoryName(m_ITunesDbFilename),
													  };
						foreach (string path in paths)
						{
							FileUtil.BuildDirectory(path);
						}
						// 音楽リソースの作成
						m_MusicPaths = new string[MUSIC_SUBPATHS.Length];
						for (int i=0 ; i<MUSIC_SUBPATHS.Length ; i++)
						{
							m_MusicPaths[i] = Path.Combine(m_MusicRootPath, MUSIC_SUBPATHS[i]);
							// Only folders created here get the Hidden attribute; existing folders
							// keep their attributes.
							if (!Directory.Exists(m_MusicPaths[i]))
							{
								FileUtil.BuildDirectory(m_MusicPaths[i]);
								DirectoryInfo di = new DirectoryInfo(m_MusicPaths[i]);
								di.Attributes	|= FileAttributes.Hidden;
							}
						}

						#endregion

						if (File.Exists(m_ITunesDbFilename))
						{
							FileInfo fi = new FileInfo(m_ITunesDbFilename);
							fi.Attributes &= ~FileAttributes.ReadOnly; // iTunesDB を読み込み専用にしておくと、iPod の本体のデータベースが壊れる

							ev.Status2 = "バックアップを作成しています...";
							OnProgress(ev);
							// The backup is taken before the file is opened exclusively, using the
							// ".bak" suffix and NumberOfBackups generations.
							BackupMaker.MakeBackup(m_ITunesDbFilename, ".bak", this.NumberOfBackups);
							ev.Status2 = "読み込み中...";
							OnProgress(ev);
							FileMode mode = FileMode.Open;
							FileAccess access = FileAccess.ReadWrite;
							FileShare share = FileShare.None;
							// Opened exclusively, so other processes cannot open the database
							// while XPodDb holds it.
							this.m_ITunesDbStream = new FileStream(m_ITunesDbFilename, mode, access, share);		
							ReadITunesDb(ev);
						}
						else
						{
							// When there is no iTunesDB yet, the file is created here. The stream
							// must be assigned before Write, because Write's CheckClosed needs it;
							// with empty collections Write produces a fresh empty database.
							FileMode mode = FileMode.CreateNew;
							FileAccess access = FileAccess.ReadWrite;
							FileShare share = FileShare.None;
							this.m_ITunesDbStream = new FileStream(m_ITunesDbFilename, mode, access, share);
							// 空の iTunesDB から新規に作成
							Write();
						}
						ev.Status2 = "拡張情報を読み込み中です...";
						ev.Position = 0;
						ev.Total = 0;
						OnProgress(ev);

						// Runs after the binary read because it matches XML entries to songs
						// already in Songs by their iPod file name.
						XPodDbManager manager = new XPodDbManager(this);
						manager.Read();
						
						// Freshly loaded state counts as saved, so a Close with no changes does
						// not rewrite the database.
						this.Saved = true;

						// SongWatcher
						CreateSongWatcher();
					}

					catch(XPodException)
					{
						throw;
					}

					catch(Exception ex)
					{
						Exception newEx = new XPodException("iPod をオープンできません。", ex);
						throw newEx;
					}
				}

				catch(Exception)
				{
					CleanUp();
					throw;
				}
			}

			finally
			{
				OnProgress(XPodProgressEventArgs.Empty);
			}
		}

		/// <summary>
		/// Reads the whole file into memory and parses it into a record tree. It adds one Song per
		/// item record and one PlayList per playlist record after the first.
		/// </summary>
		private void ReadITunesDb(XPodProgressEventArgs	ev)
		{
			try
			{
				m_ITunesDbStream.Seek(0, SeekOrigin.Begin);
				// The whole file length is cast to int and read in a single call.
				int len = (int)m_ITunesDbStream.Length;
				byte[] buffer = new byte[len];
				m_ITunesDbStream.Read(buffer, 0, len);

				RecordMHBD mhbd;
				mhbd = XPod.Core.ITunesDb.Record.Read(buffer);
				{
					// Writes a text dump of the parsed tree to the iTunesDB path plus "_dump.txt".
					string filenameTxt = this.ITunesDbFilename + DUMPFILE_SUFFIX;
					XPod.Core.ITunesDb.Record.Dumper dumper;
					dumper = new XPod.Core.ITunesDb.Record.Dumper (filenameTxt, mhbd);
				}

				// IPod の内容を読み込む
				Hashtable indices = new Hashtable();

				// アイテムリスト
				RecordMHLT mhlt = null;
				// The root must have at least two children, the song-list section first and the
				// playlist section second. Each section's first child holds the actual list.
				if (mhbd.Children.Count >= 2 && mhbd[0].Children.Count >= 1)
					mhlt = mhbd[0][0] as RecordMHLT;
				if (mhlt == null)
				{
					Exception debugException = new XPodITunesDbStructureException("曲リストを取得できません。");
					throw debugException;
				}
				ev.Status2 = "曲情報を読み込み中...";
				ev.Total = mhlt.Count;
				ev.Position = 0;
				OnProgress(ev);

				int songCount = 0;
				foreach (XPod.Core.ITunesDb.Record mhit_ in mhlt)
				{
					songCount++;
					ev.Position = songCount;
					OnProgress(ev);

					RecordMHIT mhit = mhit_ as RecordMHIT;
					if (mhit == null)
					{
						Exception debugException = new XPodITunesDbStructureException("曲を取得できません。");
						throw debugException;
					}
					Song song = new Song(this);
					// Maps each record's Index to its Song so that playlist entries, which refer
					// to songs by index, can be resolved later.
					indices[mhit.Index] = song;

					song.SetBitRate(mhit.BitRate);
					song.SetDurationInMilliSeconds(mhit.DurationInMilliSeconds);
					song.SetFileDate(mhit.FileDate);
					song.SetFileSize(mhit.FileSize);
					song.Year = mhit.MusicYear;
					song.TrackNumber = mhit.OrderInAlbum;
					// Children that are not attribute records are skipped, and attribute types not
					// listed below are ignored.
					foreach (XPod.Core.ITunesDb.Record mhod_ in mhit_)
					{
						RecordMHOD mhod = mhod_ as RecordMHOD;
						if (mhod != null)
						{
							switch(mhod.Type)
							{
								case AttributeType.Album:
									// Text attributes pass through A2M, while file name and file
									// type are stored unconverted; Write mirrors this with M2A.
									song.Album = XPodCharUtil.A2M(mhod.DataString);
									break;
								case AttributeType.Title:
									song.Title = XPodCharUtil.A2M(mhod.DataString);
									break;
								case AttributeType.Artist:
									song.Artist = XPodCharUtil.A2M(mhod.DataString);
									break;
								case AttributeType.Composer:
									song.Composer = XPodCharUtil.A2M(mhod.DataString);
									break;
								case AttributeType.Genre:
									song.Genre = XPodCharUtil.A2M(mhod.DataString);
									break;
								case AttributeType.Filename:
									song.SetIPodFilename(mhod.DataString);
									break;
								case AttributeType.FileType:
									song.SetFileType(mhod.DataString);
									break;
								default:
									break;
							}
						}
					}
					this.Songs.Add(song);
				}

				// プレイリストリスト
				RecordMHLP mhlp = null;
				if (mhbd.Children.Count >= 2 && mhbd[1].Children.Count >= 1)
					mhlp = mhbd[1][0] as RecordMHLP;
				if (mhlp == null)
				{
					Exception debugException = new XPodITunesDbStructureException("プレイリストを取得できません。");
					throw debugException;
				}
				ev.Status2 = "プレイリスト情報を読み込み中...";
				ev.Total = mhlp.Count;
				ev.Position = 0;
				OnProgress(ev);

				int listCount = 0;
				// Starts at 1 to skip the first playlist record, which Write fills with an entry
				// for every song.
				for (int i=1 ; i<mhlp.Count ; i++)
				{
					listCount++;
					ev.Position = listCount;
					OnProgress(ev);

					RecordMHYP mhyp = mhlp[i] as RecordMHYP;
					if (mhyp == null)
					{
						Exception debugException = new XPodITunesDbStructureException("プレイリストを取得できません。");
						throw debugException;
					}
					int cnt = mhyp.Children.Count;
					// A playlist record needs at least a header record and a title record; shorter
					// ones are skipped.
					if (cnt >= 2)
					{
						RecordMHOD mhod0 = mhyp[0] as RecordMHOD;
						RecordMHOD mhod1 = mhyp[1] as RecordMHOD;						
						if (mhod0 != null && mhod1 != null)
						{
							PlayList playList = new PlayList(this, XPodCharUtil.A2M(mhod1.DataString));
							// Song entries follow as pairs from child 2. For example, with 7
							// children the pairs are (2,3) and (4,5), and child 6 has no partner
							// and is ignored.
							for (int j=2 ; j+1<cnt ; j+=2)
							{
								RecordMHIP mhip = mhyp[j] as RecordMHIP;
								RecordMHOD mhod = mhyp[j+1] as RecordMHOD;
								if (mhip != null && mhod != null)
								{
									int index = mhip.SongIndex;
									// Hashtable returns null for a missing key, so entries
									// pointing at unknown song indices are dropped.
									Song song = (Song)indices[index];
									if (song != null)
									{
										playList.Songs.Add(new SongRef(this, song));
									} 
							
								}
							}
							this.PlayLists.Add(playList);
						}
					}
				}
			}

			catch(Exception ex)
			{
				// Any failure, including structure errors, reaches Open wrapped in an
				// XPodException with the original as its inner exception.
				Exception newEx = new XPodException(
					string.Format("iTunesDB の読み込み中にエラーが発生しました。", m_ITunesDbFilename),
					ex
					);
				throw newEx;
			}
		}

		#endregion


		/// <summary>
		/// Needs an open database. It replaces the iTunesDB contents with a tree built from Songs
		/// and PlayLists, then rewrites the XML side file.
		/// </summary>
		public void Write()
		{
			CheckClosed();

			XPodProgressEventArgs ev = new XPodProgressEventArgs("iPod に書き込み中です...");
			OnProgress(ev);
			try
			{
				// Truncates first so that shorter new content leaves no bytes of the old file
				// behind.
				m_ITunesDbStream.SetLength(0);
				string filenameTxt = this.ITunesDbFilename + ".wrote.txt";

				// mhbd_
				RecordMHBD mhbd_ = new RecordMHBD();
				Hashtable indices = new Hashtable();

				ev.Status2 = "曲情報を変換しています...";
				OnProgress(ev);

				// アイテムリスト
				RecordMHSD	mhsd_songlist	= new RecordMHSD(mhbd_, ListType.SongList);
				RecordMHLT	mhlt			= new RecordMHLT(mhsd_songlist);
				// Song indices start at 2 and rise by one per song, so three songs get 2, 3 and 4.
				// The Hashtable keys them by song object for the playlist pass.
				int index = 2;
				foreach (ISong song in this.Songs)
				{
					RecordMHIT mhit			= new RecordMHIT(mhlt);
					mhit.BitRate					= song.BitRate;
					mhit.DurationInMilliSeconds		= song.DurationInMilliSeconds;
					mhit.FileDate					= song.FileDate;
					mhit.FileSize					= song.FileSize;
					mhit.MusicYear					= song.Year;
					mhit.OrderInAlbum				= song.TrackNumber;
					indices[song] = index;
					mhit.Index						= index++;
					// Empty strings produce no attribute record; on read the song then keeps its
					// default for that field.
					if (song.Title.Length > 0)
						new RecordMHOD(mhit, AttributeType.Title, XPodCharUtil.M2A(song.Title));
					if (song.Artist.Length > 0)
						new RecordMHOD(mhit, AttributeType.Artist, XPodCharUtil.M2A(song.Artist));
					if (song.Album.Length > 0)
						new RecordMHOD(mhit, AttributeType.Album, XPodCharUtil.M2A(song.Album));
					if (song.Genre.Length > 0)
						new RecordMHOD(mhit, AttributeType.Genre, XPodCharUtil.M2A(song.Genre));
					if (song.Composer.Length > 0)
						new RecordMHOD(mhit, AttributeType.Composer, XPodCharUtil.M2A(song.Composer));
					// The iPod file name is written without M2A, matching how ReadITunesDb reads
					// it.
					if (song.IPodFilename.Length > 0)
						new RecordMHOD(mhit, AttributeType.Filename, song.IPodFilename);
				}

				ev.Status2 = "プレイリスト情報を変換しています...";
				OnProgress(ev);

				// プレイリスト
				RecordMHSD	mhsd_playlist	= new RecordMHSD(mhbd_, ListType.PlayList);
				RecordMHLP	mhlp			= new RecordMHLP(mhsd_playlist);
				{
					// The first playlist holds a header record and then one entry per song. Its
					// entry indices start at 2 in the same order, so they match the indices
					// assigned above.
					RecordMHYP mhyp			= new RecordMHYP(mhlp);
					RecordMHOD mhodH		= new RecordMHOD(mhyp);
					int cnt = 2;
					foreach (ISong song in this.Songs)
					{
						song.Equals(null);
						RecordMHIP mhip		= new RecordMHIP(mhyp, cnt++);
						RecordMHOD mhodT		= new RecordMHOD(mhyp);
					}
					foreach (PlayList playlist in this.PlayLists)
					{
						RecordMHYP mhypN		= new RecordMHYP(mhlp);
						RecordMHOD mhodH2		= new RecordMHOD(mhypN);
						// Each user playlist gets a header record and a title record, then
						// entry/attribute pairs. This is the layout ReadITunesDb expects: two
						// leading records, then pairs from child 2.
						RecordMHOD mhodT2		= new RecordMHOD(mhypN, AttributeType.Title, XPodCharUtil.M2A(playlist.Name));
						foreach (SongRef songRef in playlist.Songs)
						{
							Song song = songRef.Referent;
							int index2 = 0;
							// A playlist that refers to a song missing from Songs makes Write
							// throw an ApplicationException naming the playlist and the song.
							if (indices.Contains(song))
								index2 = (int)indices[song];
							else
							{
								Exception debugException = new ApplicationException(
									string.Format("プレイリスト '{0}' は、未登録の曲 '{1}' を参照しています。", playlist.ToString(), song.ToString())
									);
								throw debugException;
							}
							RecordMHIP mhipN	= new RecordMHIP(mhypN, index2++);
							RecordMHOD mhodN	= new RecordMHOD(mhypN);
						}
					}

					ev.Status2 = "iTunesDB に書き込み中です...";
					OnProgress(ev);

					// バイナリへ書き込み
					mhbd_.Write(m_ITunesDbStream);
					// Flushes so the binary data reaches the file before the side file is written.
					m_ITunesDbStream.Flush();

					// 様子を見るために txt にも書き込む
					if (filenameTxt != null)
					{	
						// Writes a text dump of the tree just written to the iTunesDB path plus
						// ".wrote.txt".
						XPod.Core.ITunesDb.Record.Dumper dumper;
						dumper = new XPod.Core.ITunesDb.Record.Dumper (filenameTxt, mhbd_);
					}

					ev.Status2 = "拡張情報を保存中です...";
					OnProgress(ev);

					// The side file is rewritten after every binary write so its per-song data
					// covers the current Songs.
					XPodDbManager manager = new XPodDbManager(this);
					manager.Write();

					// mark as 'already saved'
					this.Saved = true;
				}
			}
			finally
			{
				OnProgress(XPodProgressEventArgs.Empty);
			}
		}

		#region Close

		/// <summary>
		/// iTunesDB を開いているストリームを閉じます。
		/// 必要であれば、書き込みを行います。
		/// </summary>
		public void Close()
		{
			// Does nothing when already closed. It writes only if there are unsaved changes, and
			// CleanUp runs in the finally even when that write throws.
			if (m_ITunesDbStream != null)
			{
				XPodProgressEventArgs ev = new XPodProgressEventArgs("iPod から切断します...");
				OnProgress(ev);
				try
				{
					if (!this.Saved)
						Write();
					m_ITunesDbStream.Close();
					m_ITunesDbStream = null;
				}
				finally
				{
					CleanUp();
					OnProgress(XPodProgressEventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Also called by Open on failure. It ends in the closed state with no watcher and empty
		/// collections.
		/// </summary>
		private void CleanUp()
		{
			if (m_ITunesDbStream != null)
			{
				m_ITunesDbStream.Close();
				m_ITunesDbStream = null;
			}

			if (m_SongWatcher != null)
			{
				this.m_SongWatcher.EnableRaisingEvents = false;
				// Removing a new delegate instance works because delegates compare equal by target
				// and method.
				this.m_SongWatcher.Changed -= new FileSystemEventHandler(SongFile_Changed);
				this.m_SongWatcher.Dispose();
				this.m_SongWatcher = null;
			}

			// Fresh empty collections replace the old ones, so callers still holding the old Songs
			// or PlayLists objects keep their old contents.
			m_Songs = new Songs(this);
			m_PlayLists = new PlayLists(this);
		}
		#endregion


		#region Song Add / Remove methods

		/// <summary>
		/// Does nothing if the song's file is missing. With DontDeleteFiles false the file is
		/// deleted outright; otherwise it is moved into the trash folder under a descriptive name.
		/// </summary>
		public void RemoveSongFile(Song song)
		{
			if (!File.Exists(song.IPodFilenameFullPath))
				return;
			if (!DontDeleteFiles)
			{	// 確実に削除するように
				File.Delete(song.IPodFilenameFullPath);
				return;
			}

			// don't delete. move to another path to backup

			string ext = Path.GetExtension(song.IPodFilenameFullPath);
			string name = Path.GetFileNameWithoutExtension(song.IPodFilenameFullPath);

			string s = "{0}_{1:00}_{2}_{3}_{4}";
			// Builds album, two-digit track, title, artist and original name, so album "A", track
			// 3, title "T", artist "B" and file "x" give "A_03_T_B_x".
			string tmp = string.Format(s, song.Album, song.TrackNumber, song.Title, song.Artist, name);

			StringBuilder builder = new StringBuilder(tmp.Length);
			CharEnumerator enu = tmp.GetEnumerator();
			while (enu.MoveNext())
			{
				char c = enu.Current;
				bool exclude = false;
				if (Char.IsControl(c))
					exclude = true;
				else if (Array.IndexOf(InvalidPathChars, c) >= 0 || Array.IndexOf(Path.InvalidPathChars, c) >= 0)
					exclude = true;
				if (!exclude)
					builder.Append(c);
			}
			string newName = builder.ToString();

			// Cut to 60 characters before the counter and extension are added.
			if (newName.Length > 60)
				newName = newName.Substring(0,60);

			string newPath = null;
			// Tries the bare name first, then appends 2, 3 and so on until no file exists, for
			// example "A_03_T_B_x.mp3" then "A_03_T_B_x2.mp3".
			for (int i=1 ; ; i++)
			{
				newPath = Path.Combine(this.TrashPath, newName + (i > 1 ? i.ToString() : "")) + ext;
				if (!File.Exists(newPath))
					break;
			}
			File.Move(song.IPodFilenameFullPath, newPath);

		}

		#endregion


		#region Debug Methods
		/// <summary>
		/// Writes a heading line and then one numbered line per song, counting from 1.
		/// </summary>
		public void Dump(System.IO.TextWriter wr)
		{
			if (wr == null)
				throw EF.ArgumentNullException("wr");
			wr.WriteLine("XPodDb:");
			int n = 0;
			foreach (ISong song in Songs)
			{
				wr.WriteLine(string.Format("  {0}: {1}", ++n, song.ToString()));
			}
		}

		#endregion

		#region API-s for class Song
		/// <summary>
		/// ローカルファイルから iPod の音楽フォルダにコピーします。
		/// </summary>
		/// <param name="localFilename">ローカルファイル名です。</param>
		/// <returns>iPod 内のファイル名です。</returns>
		internal string CopyMusicFileFromLocal(string localFilename)
		{
			// IPod -- ルート + 単位フォルダ
			//
			// path of "localFilename"		-> iPodPath;
			//
			// new File name				-> MusicPath + F00 - F19 + FileOnlyName
			// IPod File Path				->				+ IPOD_SEPARATOR

			string mp3Folder = null;
			// Picks the subfolder with the fewest files. Because the comparison is strict, ties go
			// to the earlier folder.
			int minFilesInFolder = Int32.MaxValue;
			for (int i=0 ; i < MusicPaths.Length ; i++)
			{
				string path = MusicPaths[i];
				DirectoryInfo di = new DirectoryInfo(path);
				int fileCount = di.GetFiles().Length;
				if (fileCount < minFilesInFolder)
				{
					minFilesInFolder = fileCount;
					mp3Folder = path;
				}

			}
			string iPodFilename = null;
			string onlyFilename = Path.GetFileNameWithoutExtension(localFilename);
			// Only the base name is cleaned; the extension is kept as given.
			onlyFilename = MakeIPodCompatibleFilename(onlyFilename);
			string extension = Path.GetExtension(localFilename);
			// Adds a counter from 2 upward until the target name is unused in the chosen folder.
			for (int i=1 ; ; i++)
			{
				iPodFilename = Path.Combine(mp3Folder, onlyFilename + (i > 1 ? i.ToString() : "") + extension);
				if (!File.Exists(iPodFilename))
					break;
			}


			// Copy

			string iPodPath = iPodFilename.Substring(m_IPodHome.Length);
			// Strips leading separators from the path relative to the root, then prefixes the iPod
			// separator. "E:\iPod_Control\Music\F03\a.mp3" under root "E:\" becomes
			// ":iPod_Control:Music:F03:a.mp3".
			while (iPodPath.StartsWith(Path.DirectorySeparatorChar + ""))
				iPodPath = iPodPath.Substring(1);
			iPodPath = IPOD_PATH_SEPARATOR_CHAR + iPodPath.Replace(Path.DirectorySeparatorChar, IPOD_PATH_SEPARATOR_CHAR);


			Song deleteSong = null;
			// Removes every song whose file is the target path, looping because more than one may
			// match.
			while ((deleteSong = Songs.GetSongFromFullPathFilename(iPodFilename)) != null)
			{
				Songs.Remove(deleteSong);
			}


			try
			{
				// Overwrite is false, so the copy throws if a file appeared at the target after
				// the existence check.
				File.Copy(localFilename, iPodFilename, false);
			}
			catch(Exception)
			{
				throw;
			}

			return iPodPath;
		}

		/// <summary>
		/// Keeps printable ASCII from '!' to '~' and replaces everything else, spaces included,
		/// with '_'. "My Song é" becomes "My_Song__".
		/// </summary>
		private string MakeIPodCompatibleFilename(string name)
		{
			StringBuilder builder = new StringBuilder(name.Length);
			foreach (char c in name)
			{
				if ('!' <= c && c <= '~')
					builder.Append(c);
				else
					builder.Append('_');
			}
			return builder.ToString();
		}

		/// <summary>
		/// Ignores files that belong to no song. If the file still exists and TimeChanged reports
		/// no change for its last write time, the event is dropped; a missing file is still
		/// rescanned.
		/// </summary>
		private void SongFile_Changed(object sender, FileSystemEventArgs e)
		{
			string file = e.FullPath;
			Song song = this.Songs.GetSongFromFullPathFilename(file);
			if (song == null)
				return;
			FileInfo fi = new FileInfo(e.FullPath);
			if (fi.Exists)
				if (!song.TimeChanged(fi.LastWriteTime))
					return;


			XPodProgressEventArgs ev = new XPodProgressEventArgs("");
			ev.Status1 = "ファイルが更新されました..." + "(" + song.Title + ")";
			OnProgress(ev);
			try
			{
				// Rescans the tags first, so SongPropertyChanged handlers see the updated values.
				song.RescanTags(true);

				XPodSongEventArgs eve = new XPodSongEventArgs(song);
				OnSongPropertyChanged(eve);
			}
			finally
			{
				OnProgress(XPodProgressEventArgs.Empty);
			}
		}


		#endregion

		/// <summary>
		/// iPod の HD 容量 (FormatBytes) を返します。
		/// </summary>
		public long GetDiskSize()
		{
			// Asks DiskInfo for the volume sizes and returns the total as a signed long.
			ulong b, total, free;
			DiskInfo.GetFreeSpace(this.IPodHome, out b, out total, out free);
			return (long)total;
		}
		/// <summary>
		/// iPod の HD の空き容量 (FormatBytes) を返します。
		/// </summary>
		public long GetDiskFreeSpace()
		{
			// Same call as GetDiskSize, returning the free amount instead.
			ulong b, total, free;
			DiskInfo.GetFreeSpace(this.IPodHome, out b, out total, out free);
			return (long)free;
		}

		#region XPodDbManager

		/// <summary>
		/// <see cref="System.Xml">System.Xml</see> を使って、XPodDB を読み書きするクラスです。
		/// </summary>
		private class XPodDbManager
		{
			#region Constants
			/// <summary>
			/// Written as the version attribute with two decimals, so 2.3 is stored as "2.30".
			/// </summary>
			private const double VERSION = 2.3;
			/// <summary>
			/// XML element and attribute names shared by Read and Write.
			/// </summary>
			class Tags
			{
				public static readonly string ROOT_TAG = "xpoddb";
				public static readonly string VERSION_TAG = "version";
				public static readonly string SONGS_TAG = "songs";
				public static readonly string SONG_TAG = "song";
				public static readonly string IPOD_FILENAME_TAG = "ipodFilename";
				public static readonly string CRC_TAG = "crc32";
				public static readonly string MPEG_FREQUENCY_TAG = "mpegFrequency";
				public static readonly string MPEG_FRAME_COUNT_TAG = "mpegFrameCount";
				public static readonly string MPEG_VERSION_TAG = "mpegVersion";
				public static readonly string MPEG_AUDIO_LAYER_TAG = "mpegAudioLayer";
				public static readonly string MPEG_CHANNELS_TAG = "mpegChannels";
				public static readonly string MPEG_DATA_SIZE_TAG = "mpegDataSize";
				public static readonly string MPEG_FRAMES_FILE_OFFSET_TAG = "MpegFramesFileOffset";
				public static readonly string FILE_STATE_TAG = "fileState";

			}
			#endregion
			
			private XPodDb m_XPodDb;
			public XPodDb XPodDb
			{
				get { return m_XPodDb; }
			}

			public XPodDbManager(XPodDb xPodDb)
			{
				if (xPodDb == null)
					throw EF.ArgumentNullException("xPodDb");
				m_XPodDb = xPodDb;
			}


			/// <summary>
			/// XPodDB から情報を取得します。ただし、XPodDb インスタンスは iTunesDB によって初期化されている
			/// 必要があります。
			/// </summary>
			public void Read()
			{
				// A missing or unreadable side file makes Read return silently, leaving the songs
				// as read from iTunesDB.
				XmlDocument doc = null;
				try
				{
					doc = new XmlDocument();
					doc.Load(this.XPodDb.XPodDbFilename);
				}
				catch(Exception)
				{	//対応付けられていないファイルは無視
					return;
				}

				try
				{
					// root
					XmlElement root = (XmlElement)doc.DocumentElement;
					string sVersion = root.GetAttribute(Tags.VERSION_TAG);
					// Defaults to 1 when the attribute is missing or unparsable; the CRC below is
					// only read from version 2 on.
					double version = 1;
					try
					{
						version = double.Parse(sVersion);
					}catch(Exception) {}

					// songs
					XmlElement songsElement = root.SelectSingleNode(Tags.SONGS_TAG) as XmlElement;
					if (songsElement != null)
					{
						// song
						foreach (XmlNode songNode in songsElement.SelectNodes(Tags.SONG_TAG))
						{
							XmlElement songElement = songNode as XmlElement;
							if (songElement != null)
							{
								string ipodFilename = songElement.GetAttribute(Tags.IPOD_FILENAME_TAG);
								if (ipodFilename != null && ipodFilename.Length != 0)
								{
									// Entries are matched by iPod file name, and entries for
									// unknown songs are ignored.
									Song song = this.XPodDb.Songs.GetSongFromIPodFilename(ipodFilename);
									if (song != null)
									{
										// ファイル間違いチェック
										if (version >= 2)
										{
											string crc = songElement.GetAttribute(Tags.CRC_TAG);
											if (crc != null && crc.Length > 0)
											{
												try
												{
													// Parsed as hexadecimal, matching the "X" format
													// Write uses.
													long l = System.Int64.Parse(crc, System.Globalization.NumberStyles.HexNumber);
													song.SetMpegDataCRC32(l);
												}catch(Exception) {}
											}
										}
										string str = null;
										{

											// Each attribute is parsed on its own, and a bad value
											// is skipped, leaving that song field unchanged.
											str = songElement.GetAttribute(Tags.MPEG_FREQUENCY_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														float v = float.Parse(str);
														song.SetMpegFrequency(v);
												}catch(Exception) {}
											}

											str = songElement.GetAttribute(Tags.MPEG_FRAME_COUNT_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														int v = Int32.Parse(str);
														song.SetMpegFrameCount(v);
												}catch(Exception) {}
											}
											
											str = songElement.GetAttribute(Tags.MPEG_VERSION_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														int v = Int32.Parse(str);
														song.SetMpegVersion((Britero.Lib.Mp3.Info.Mpeg.MpegVersion)v);
												}catch(Exception) {}
											}
											
											str = songElement.GetAttribute(Tags.MPEG_AUDIO_LAYER_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														int v = Int32.Parse(str);
														song.SetMpegAudioLayer(v);
												}catch(Exception) {}
											}
											
											str = songElement.GetAttribute(Tags.MPEG_AUDIO_LAYER_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														int v = Int32.Parse(str);
														song.SetMpegAudioLayer(v);
												}catch(Exception) {}
											}
											
											str = songElement.GetAttribute(Tags.MPEG_CHANNELS_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														int v = Int32.Parse(str);
														song.SetMpegChannels((Britero.Lib.Mp3.Info.Mpeg.MpegChannels)v);
												}catch(Exception) {}
											}
											
											str = songElement.GetAttribute(Tags.MPEG_DATA_SIZE_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														int v = Int32.Parse(str);
														song.SetMpegDataSize(v);
												}catch(Exception) {}
											}

											str = songElement.GetAttribute(Tags.MPEG_FRAMES_FILE_OFFSET_TAG);
											if (str!=null && str.Length>0)
											{
												try{
														int v = Int32.Parse(str);
														song.SetMpegFramesFileOffset(v);
												}catch(Exception) {}
											}
										}
										#region FileState
										// Read regardless of the file's version.
										str = songElement.GetAttribute(Tags.FILE_STATE_TAG);
										if (str!=null && str.Length>0)
										{
											try{
													SongFileState v = (SongFileState)Int32.Parse(str);
													song.SetFileState(v);
											}catch(Exception) {}
										}
										#endregion

									} 
								} 
							} 
						}
					}
				}
				catch(Exception)
				{
				}

			}

			/// <summary>
			/// XPodDB に情報を保存します。
			/// </summary>
			public void Write()
			{
				// FileMode.Create replaces any earlier side file, while FileShare.Read still lets
				// other readers open it.
				Stream stream = null;
				XmlTextWriter writer = null;
				try
				{
					stream = new FileStream(this.XPodDb.XPodDbFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
					writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
					writer.Formatting = Formatting.Indented;
					writer.WriteStartDocument (true);
					writer.WriteStartElement (Tags.ROOT_TAG);
					writer.WriteAttributeString (Tags.VERSION_TAG, VERSION.ToString("0.00"));
					writer.WriteStartElement (Tags.SONGS_TAG);
					foreach (Song song in this.XPodDb.Songs)
					{
						writer.WriteStartElement(Tags.SONG_TAG);
						writer.WriteAttributeString(Tags.IPOD_FILENAME_TAG, song.IPodFilename);
						// Attributes whose values are negative are omitted, so a later Read leaves
						// those song fields as they are.
						if (song.MpegDataCRC32 >= 0)
							writer.WriteAttributeString(Tags.CRC_TAG, song.MpegDataCRC32.ToString("X"));
						if (song.MpegFrequency >= 0)
							writer.WriteAttributeString(Tags.MPEG_FREQUENCY_TAG, song.MpegFrequency.ToString());
						if (song.MpegFrameCount >= 0)
							writer.WriteAttributeString(Tags.MPEG_FRAME_COUNT_TAG, song.MpegFrameCount.ToString());
						if ((int)song.MpegVersion >= 0)
							writer.WriteAttributeString(Tags.MPEG_VERSION_TAG, ((int)song.MpegVersion).ToString());
						if (song.MpegAudioLayer >= 0)
							writer.WriteAttributeString(Tags.MPEG_AUDIO_LAYER_TAG, song.MpegAudioLayer.ToString());
						if ((int)song.MpegChannels >= 0)
							writer.WriteAttributeString(Tags.MPEG_CHANNELS_TAG, ((int)song.MpegChannels).ToString());
						if (song.MpegDataSize >= 0)
							writer.WriteAttributeString(Tags.MPEG_DATA_SIZE_TAG, song.MpegDataSize.ToString());
						if (song.MpegFramesFileOffset >= 0)
							writer.WriteAttributeString(Tags.MPEG_FRAMES_FILE_OFFSET_TAG, song.MpegFramesFileOffset.ToString());

						// Always written, unlike the MPEG attributes.
						writer.WriteAttributeString(Tags.FILE_STATE_TAG, ((int)song.FileState).ToString());

						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndElement ();
				}
				finally
				{
					// The writer is closed before the stream, and both closes run even when
					// writing throws.
					if (writer != null)
					{
						writer.Close();
						writer = null;
					}
					if (stream != null)
					{
						stream.Close();
						stream = null;
					}
				}

			}
		}
		#endregion
	}
}
