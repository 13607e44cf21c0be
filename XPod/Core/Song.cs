/*
 * Holds one track's editable tag text, its location on the device and facts read from its MPEG
 * stream, tied for life to the XPodDb given to the constructor. The device path is assigned once
 * through SetIPodFilename, which derives the slash form, the full path under the database's
 * IPodHome and the bare file name. RescanTags reads that file, or another one, through the Mp3Info
 * library, copies its tags through the public setters and fills the cached MPEG fields, where -1
 * means unknown. Tag setters and most internal setters clear the database's Saved flag.
 */
using System;
using System.IO;
using Britero.Lib;
using Britero.Lib.Mp3.Info;
using Britero.Lib.Mp3.Info.Mpeg;
using Path = System.IO.Path;

namespace XPod.Core
{
	/// <summary>
	/// 曲を表現するクラス.
	/// </summary>
	public class Song
		: ISong, IXPodDbItem
	{
		/// <summary>
		/// このアイテムを保持するデータベースを返します。
		/// </summary>
		public XPodDb MasterDatabase
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MasterDatabase; 
			}
		}
		/// <summary>
		/// Set only by the constructor, which rejects null, so every setter can dereference it
		/// without a check.
		/// </summary>
		private XPodDb m_MasterDatabase;

		/// <summary>
		/// このアイテムへの参照を返します。
		/// </summary>
		public Song Referent
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{ 
				// Returns the instance itself, so code holding either a Song or a SongRef can
				// reach the underlying Song the same way.
				return this;
			} 
		}

		/// <summary>
		/// ジャンルを取得/設定します.
		/// </summary>
		public string Genre
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_Genre;
			}
			set
			{
				// Null is stored as an empty string, so readers never see null. Any assignment
				// clears Saved, even one that stores the value already held; the other string
				// setters follow the same rule.
				if (value == null)
					value = "";
				m_Genre = value;
				MasterDatabase.Saved = false;
			}
		}
		private string m_Genre = "";

		/// <summary>
		/// タイトルを取得/設定します.
		/// </summary>
		public string Title
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// An empty title falls back to the device file name without extension, so a file
				// BJVQ.mp3 with no title reads as BJVQ. Before SetIPodFilename runs, that fallback
				// is null.
				if (m_Title == null  ||  m_Title.Length <= 0)
					return this.IPodFilenameWithoutExtension;
				return m_Title;
			}
			set
			{
				if (value == null)
					value = "";
				m_Title = value;
				MasterDatabase.Saved = false;
			}
		}
		private string m_Title = "";

		/// <summary>
		/// アーティストを取得/設定します.
		/// </summary>
		public string Artist
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_Artist;
			}
			set
			{
				if (value == null)
					value = "";
				m_Artist = value;
				MasterDatabase.Saved = false;
			}
		}
		private string m_Artist = "";

		/// <summary>
		/// 作曲者を取得/設定します.
		/// </summary>
		public string Composer
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_Composer;
			}
			set
			{
				if (value == null)
					value = "";
				m_Composer = value;
				MasterDatabase.Saved = false;
			}
		}
		private string m_Composer = "";
	    
		/// <summary>
		/// アルバムを取得/設定します.
		/// </summary>
		public string Album
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_Album;
			}
			set
			{
				if (value == null)
					value = "";
				m_Album = value;
				MasterDatabase.Saved = false;
			}
		}
		private string m_Album = "";

		/// <summary>
		/// トラック番号を取得/設定します.
		/// </summary>
		public int TrackNumber
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_TrackNumber;
			}
			set
			{
				m_TrackNumber = value;
				MasterDatabase.Saved = false;
			}
		}
		private int m_TrackNumber;

		/// <summary>
		/// 録音年を取得/設定します.
		/// </summary>
		public int Year
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_Year;
			}
			set
			{
				m_Year = value;
				MasterDatabase.Saved = false;
			}
		}
		private int m_Year;

		/// <summary>
		/// iPod 上のファイル名を取得します.
		/// </summary>
		public string IPodFilename
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_IPodFilename;
			}
		}
		/// <summary>
		/// Null means no device file has been assigned yet.
		/// </summary>
		private string m_IPodFilename = null;

		internal void SetIPodFilename(string value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			// The name can be set only once; the derived path fields are computed from it right
			// after and are not recomputed.
			if (m_IPodFilename != null)
				throw new ApplicationException("内部エラー: IPodFilename が変更されようとしました。");
			m_IPodFilename = value;
			this.SetIPodFilename();
			MasterDatabase.Saved = false;
		}

		/// <summary>
		/// iPod 上のファイル名(/区切りの文字列)を取得します.
		/// In ex: :iPod_Control:Music:F33:BJVQ.mp3 -> iPod_Control/Music/F33/BJVQ.mp3
		/// </summary>
		public string IPodFilenameSlash
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_IPodFilenameSlash;
			}
		}
		private string m_IPodFilenameSlash;

		/// <summary>
		/// iPod 上のファイルへのフルパス
		/// </summary>
		public string IPodFilenameFullPath
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_IPodFilenameFullPath;
			}
		}
		private string m_IPodFilenameFullPath;

		/// <summary>
		/// 拡張子を含まない iPod 上のファイル名を取得します.
		/// In ex: :iPod_Control:Music:F33:BJVQ.mp3 -> "BJVQ"
		/// </summary>
		public string IPodFilenameWithoutExtension
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_IPodFilenameWithoutExtension;
			}
		}
		private string m_IPodFilenameWithoutExtension;

		/// <summary>
		/// ローカルファイル名を取得します.
		/// データベース中には保存されません。
		/// </summary>
		public string LocalFilename
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_LocalFilename;
			}
		}
		private string m_LocalFilename = "";

		/// <summary>
		/// ファイルの種別(MPEG-1Layer3 など)を取得します
		/// </summary>
		public string FileType
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_FileType;
			}
		}
		private string m_FileType;
		internal void SetFileType(string value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			m_FileType = value;
			this.MasterDatabase.Saved = false;
		}

		/// <summary>
		/// ビットレートを取得します.
		/// 単位は bps です。
		/// </summary>
		public int BitRate
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_BitRate;
			}
		}
		private int m_BitRate;
		internal void SetBitRate(int value)
		{
			this.m_BitRate = value;
			this.MasterDatabase.Saved = false;
		}

		/// <summary>
		/// 演奏時間を取得します.
		/// 単位はミリ秒です。
		/// </summary>
		public int DurationInMilliSeconds
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_DurationInMilliSeconds;
			}

		}
		private int m_DurationInMilliSeconds;
		internal void SetDurationInMilliSeconds(int value)
		{
			this.m_DurationInMilliSeconds = value;
			this.MasterDatabase.Saved = false;
		}

		/// <summary>
		/// 最終更新/作成日時を取得します
		/// </summary>
		public System.DateTime FileDate
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_FileDate;
			}
		}
		private System.DateTime  m_FileDate;

		internal void SetFileDate(System.DateTime value)
		{
			this.m_FileDate = value;
			this.MasterDatabase.Saved = false;
		}

		/// <summary>
		/// ファイル容量(byte 単位)を取得します
		/// </summary>
		public int FileSize 
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get { return m_FileSize; } 
		}

		private int m_FileSize;
		internal void SetFileSize(int value)
		{
			this.m_FileSize = value;
			this.MasterDatabase.Saved = false;
		}

		#region Mpeg

		/// <summary>
		/// Mpeg データから得られたハッシュ値を返します。
		/// 負なら無効値です。
		/// </summary>
		public long MpegDataCRC32
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegDataCRC32;
			}
		}
		/// <summary>
		/// -1 marks the checksum unknown; RescanTags and SongFinder treat any negative value as
		/// needing a scan.
		/// </summary>
		private long m_MpegDataCRC32 = -1;
		internal void SetMpegDataCRC32(long value)
		{
			// Only positive values are kept. Zero and negatives both become -1, so a checksum of
			// zero reads as unknown.
			if (value > 0)
				m_MpegDataCRC32 = value;
			else
				m_MpegDataCRC32 = -1/*無効値*/;
			this.MasterDatabase.Saved = false;
		}

		/// <summary>
		/// MPEG の周波数を返します。
		/// 負なら無効値です。
		/// </summary>
		public float MpegFrequency
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegFrequency;
			}
		}
		private float m_MpegFrequency = -1;
		internal void SetMpegFrequency(float value)
		{
			m_MpegFrequency = value;
		}

		/// <summary>
		/// MPEG の フレーム数を返します。
		/// 負なら無効値です。
		/// </summary>
		public int MpegFrameCount
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegFrameCount;
			}
		}
		private int m_MpegFrameCount = -1;
		internal void SetMpegFrameCount(int value)
		{
			m_MpegFrameCount = value;
		}

		/// <summary>
		/// MPEG のバージョンを返します。
		/// Unknown なら無効値です。
		/// </summary>
		public MpegVersion MpegVersion
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegVersion;
			}
		}
		/// <summary>
		/// The value -1, cast to the enum, is the unset default, matching the -1 defaults of the
		/// numeric MPEG fields.
		/// </summary>
		private MpegVersion m_MpegVersion = (MpegVersion)(-1);
		internal void SetMpegVersion(MpegVersion value)
		{
			m_MpegVersion = value;
		}

		/// <summary>
		/// MPEG の オーディオ レイヤーを返します。
		/// 負なら無効値です。
		/// </summary>
		public int MpegAudioLayer
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegAudioLayer;
			}
		}
		private int m_MpegAudioLayer = -1;
		internal void SetMpegAudioLayer(int value)
		{
			m_MpegAudioLayer = value;
		}

		/// <summary>
		/// Mpeg のチャネルを返します。
		/// Unknown なら無効値です。
		/// </summary>
		public MpegChannels MpegChannels
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegChannels;
			}
		}
		private MpegChannels m_MpegChannels = (MpegChannels)(-1);
		internal void SetMpegChannels(MpegChannels value)
		{
			m_MpegChannels = value;
		}

		/// <summary>
		/// MPEG フレーム部のファイル中に占める容量を byte 単位で返します。
		/// 負なら無効値です。
		/// </summary>
		public int MpegDataSize
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegDataSize;
			}
		}
		private int m_MpegDataSize = -1;
		internal void SetMpegDataSize(int value)
		{
			m_MpegDataSize = value;
		}

		
		/// <summary>
		/// Mpeg データのファイルからのオフセット
		/// </summary>
		public int MpegFramesFileOffset
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MpegFramesFileOffset;
			}
		}
		private int m_MpegFramesFileOffset = -1;
		internal void SetMpegFramesFileOffset(int value)
		{
			m_MpegFramesFileOffset = value;
		}

		#endregion

		/// <summary>
		/// ファイル状態を返す。
		/// </summary>
		public SongFileState FileState
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_FileState;
			}
		}
		/// <summary>
		/// Stays OK until RescanTags records a missing file or an unreadable format.
		/// </summary>
		private SongFileState m_FileState = SongFileState.OK;
		internal void SetFileState(SongFileState value)
		{
			m_FileState = value;
		}
		/// <summary>
		/// 曲の情報を返します。
		/// 通常は RescanTags メソッドから間接的に設定されます。
		/// </summary>
		public IMp3Info Mp3Info
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_Mp3Info;
			}
		}
		private IMp3Info m_Mp3Info = null;

		/// <summary>
		/// Removes one leading device separator, turns each remaining one into the platform's
		/// directory separator, then joins the result to MasterDatabase.IPodHome. The extensionless
		/// name is taken from that full path. If the device separator is ':' on a Windows host,
		/// ':iPod_Control:Music:F33:BJVQ.mp3' gives iPod_Control\Music\F33\BJVQ.mp3 under IPodHome
		/// and BJVQ.
		/// </summary>
		private void SetIPodFilename()
		{
			m_IPodFilenameSlash = m_IPodFilename;
			if (m_IPodFilenameSlash.StartsWith(""+XPodDb.IPOD_PATH_SEPARATOR_CHAR))
				m_IPodFilenameSlash = m_IPodFilenameSlash.Substring(1);
			m_IPodFilenameSlash = m_IPodFilenameSlash.Replace(XPodDb.IPOD_PATH_SEPARATOR_CHAR, System.IO.Path.DirectorySeparatorChar);
			// Path.Combine returns its second argument alone when that argument is rooted, so the
			// leading separator must be stripped first or IPodHome would be dropped.
			m_IPodFilenameFullPath = System.IO.Path.Combine(this.MasterDatabase.IPodHome, m_IPodFilenameSlash);

			m_IPodFilenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(m_IPodFilenameFullPath);
		}

		/// <summary>
		/// The database is fixed here and has no setter; a null database throws before any field is
		/// set.
		/// </summary>
		internal Song(XPodDb db)
		{
			if (db == null)
				throw EF.ArgumentNullException("db");
			this.m_MasterDatabase =db;
		}

		/// <summary>
		/// この Song を参照する SongRef を作成します。
		/// </summary>
		/// <returns></returns>
		public SongRef CreateReference()
		{
			// Each call creates a new SongRef bound to this song and its database.
			return new SongRef(this.MasterDatabase, this);
		}

		/// <summary>
		/// Data のどれかに変更があった時に呼ばれます。
		/// </summary>
		protected virtual void OnChanged()
		{
		}

		#region Object members

		/// <summary>
		/// string 表現を返します。
		/// </summary>
		/// <returns>string 表現.</returns>
		public override string ToString()
		{
			return string.Format("song: Title:'{0}' Artist:'{1}'", this.Title, this.Artist);
		}

		#endregion

		/// <summary>
		/// キャッシュプロパティを初期化します。
		/// </summary>
		private void SetDefaultToCustomProperties()
		{
			// Restores each cached MPEG field to its -1 unset value. Going through
			// SetMpegDataCRC32 also clears Saved.
			SetMpegDataCRC32(-1);
			SetMpegAudioLayer(-1);
			SetMpegChannels((MpegChannels)(-1));
			SetMpegFrameCount(-1);
			SetMpegFrequency(-1);
			SetMpegVersion((MpegVersion)(-1));
			SetMpegDataSize(-1);
			SetMpegFramesFileOffset(-1);
		}
		

		/// <summary>
		/// MP3 タグなどの情報を再取得します
		/// </summary>
		/// <param name="force">true なら更新日時に関わらず強制的に再スキャンします。</param>
		public void RescanTags(bool force)
		{
			// Scans the device file. IPodFilenameFullPath stays null until SetIPodFilename has
			// run, and FileInfo does not accept a null path.
			RescanTags(force, this.IPodFilenameFullPath);
		}

		/// <summary>
		/// MP3 タグなどの情報を再取得します.
		/// filename が IPodFilenameFullPath ならファイルが存在しない時は IO.FileNotFoundException 発生します。
		/// </summary>
		/// <param name="force">true なら更新日時に関わらず強制的に再スキャンします。</param>
		/// <param name="filename">このファイルから情報を取得します。</param>
		public void RescanTags(bool force, string filename)
		{
			FileInfo fi = new FileInfo(filename);
			if (! fi.Exists) 
			{
				// The cache is wiped and FileNotFound recorded before the throw, so the state
				// remains visible to callers that catch the exception.
				SetDefaultToCustomProperties();
				SetFileState(SongFileState.FileNotFound);
				throw new FileNotFoundException("ファイル '"+filename+"' は存在しません。");
			}
			SetFileState(SongFileState.OK);
			DateTime timestamp = fi.LastWriteTime;

			// The scan is skipped only when the checksum, the data size and the frame offset are
			// all known, force is false, and the write time is within TimeChanged's four seconds
			// of the stored FileDate.
			if (this.MpegDataCRC32 >= 0  &&  this.MpegDataSize >= 0 
				&&  this.MpegFramesFileOffset >= 0
				&&  ! force  &&  ! TimeChanged(timestamp))
			{
				return;
			}

			this.MasterDatabase.Saved = false;
			// Cleared first, so a failed read leaves Mp3Info null rather than holding the previous
			// scan's result.
			m_Mp3Info = null;
			try
			{
				IMp3Info mp3info = Britero.Lib.Mp3.Info.Mp3Info.Get(fi.FullName,
					MasterDatabase.Mp3Id3v1Encoding,
					MasterDatabase.Mp3Id3v2NotUnicodeEncoding,
					true);
				m_Mp3Info = mp3info;
				if (mp3info.HasID3v1Tag  ||  mp3info.HasID3v2Tag)
				{
					this.Album = mp3info.Id3Album;
					this.Artist = mp3info.Id3Artist;
					this.Title = mp3info.Id3Title;
					this.TrackNumber = mp3info.Id3TrackNumber;
					this.Year = mp3info.Id3Year;
					this.Composer = mp3info.Id3Composer;
					// An ID3v1 code from 0 to 255 is mapped through GenreManager, then a non-empty
					// ID3v2 genre text replaces it. For example, any valid code together with
					// ID3v2 text 'Live' gives 'Live', and code -1 with no ID3v2 text gives an
					// empty genre.
					Genre = "";
					if (0 <= mp3info.Id3Genre  &&  mp3info.Id3Genre <= 255)
						Genre = MasterDatabase.GenreManager.GetFromCode((byte)mp3info.Id3Genre);
					if (mp3info.Id3v2Genre.Length > 0)
						Genre = mp3info.Id3v2Genre;
				}
				else
				{
					// With no tag at all, every tag field is blanked; Title then falls back to the
					// file name.
					this.Album = "";
					this.Artist = "";
					this.Genre = "";
					this.Title = "";
					this.TrackNumber = 0;
					this.Year = 0;
					this.Composer = "";
				}

				// Seconds become whole milliseconds, truncated toward zero; 215.5 s gives 215500.
				SetDurationInMilliSeconds((int)(mp3info.MpegSeconds*1000));
				SetBitRate (mp3info.MpegBitRate);
				SetFileSize ((int)fi.Length);
				// Stores the same write time that the skip test compares against on the next scan.
				SetFileDate(timestamp);

				SetMpegDataCRC32(mp3info.MpegDataCRC32);
				SetMpegAudioLayer(mp3info.MpegLayer);
				SetMpegChannels(mp3info.MpegChannels);
				SetMpegFrameCount(mp3info.MpegFrameCount);
				SetMpegFrequency(mp3info.MpegFrequency);
				SetMpegVersion(mp3info.MpegVersion);
				SetMpegDataSize(mp3info.GetMpegDataSize());
				SetMpegFramesFileOffset(mp3info.MpegFramesFileOffset);

				SetFileState(SongFileState.OK);
			}
			catch (Exception e)
			{
				// Any read or parse failure resets the MPEG cache and marks UnknownFormat before
				// rethrowing. Tag fields already assigned during this call keep their new values.
				SetDefaultToCustomProperties();
				SetFileState(SongFileState.UnknownFormat);
				throw e;
			}
		}

		/// <summary>
		/// IPodFilenameFullPath で指定されたファイルの最終更新日時と datetime を比較します。
		/// </summary>
		/// <param name="datetime">比較する日時</param>
		/// <returns>誤差を越えて日時が異なっていれば true を返します。</returns>
		public bool TimeChanged(System.DateTime datetime)
		{
			// Allows a difference of up to four seconds either way. With a stored FileDate of
			// 12:00:00, a write time of 12:00:03 counts as unchanged, while 12:00:05 or 11:59:55
			// counts as changed.
			return  Math.Abs((FileDate - datetime).TotalSeconds) > 4;
		}
	}
}
