using Britero.Lib;

using Britero.Lib.Mp3.Info;
using Britero.Lib.Mp3.Info.Mpeg;
using System;

namespace XPod.Core
{
	/// <summary>
	/// XPodDb データベースの中で音楽ファイルを参照する時に使用します。
	/// </summary>
	public class SongRef
		: ISong, IXPodDbItem
	{
		private Song m_Referent;
		private XPodDb m_MasterDatabase;

		/// <summary>
		/// この SongRef の Referent である Song を返します。
		/// </summary>
		public Song Referent
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.m_Referent;
			}
		}

		/// <summary>
		/// 参照先が含まれるデータベースを返します。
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
		/// The database is kept apart from the referent, so SongRefs checks it against its own
		/// database.
		/// </summary>
		internal SongRef(XPodDb db, Song referent)
		{
			if (db == null)
				throw EF.ArgumentNullException("db");
			this.m_MasterDatabase = db;
			if (referent == null)
				throw EF.ArgumentNullException("referent");
			this.m_Referent = referent;
		}

		#region Object members

		/// <summary>
		/// string 表現を返します。
		/// </summary>
		/// <returns>string 表現</returns>
		public override string ToString()
		{
			return "SongRef: "+Referent.ToString();
		}

		#endregion

		#region ISong メンバ

		/// <summary>
		/// この Song を参照する SongRef を作成します。
		/// </summary>
		/// <returns></returns>
		public SongRef CreateReference()
		{
			// Returns a new reference to the same Song, not a copy of this ref.
			return Referent.CreateReference();
		}

		/// <summary>
		/// ジャンルを取得/設定します.
		/// </summary>
		public string Genre
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.Genre;
			}
			set
			{
				// Writes go to the shared Song, so every ref to it sees the change and the
				// database is marked unsaved.
				Referent.Genre = value;
			}
		}

		/// <summary>
		/// タイトルを取得/設定します.
		/// </summary>
		public string Title
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.Title;
			}
			set
			{
				Referent.Title = value;
			}
		}

		/// <summary>
		/// アーティストを取得/設定します.
		/// </summary>
		public string Artist
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.Artist; 
			}
			set
			{ 
				Referent.Artist = value;
			}
		}
	    
		/// <summary>
		/// 作曲者を取得/設定します.
		/// </summary>
		public string Composer
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.Composer; 
			}
			set
			{ 
				Referent.Composer = value; 
			}
		}
	    
		/// <summary>
		/// アルバムを取得/設定します.
		/// </summary>
		public string Album
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.Album; 
			}
			set
			{ 
				Referent.Album = value;
			}
		}

		/// <summary>
		/// トラック番号を取得/設定します.
		/// </summary>
		public int TrackNumber
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.TrackNumber; 
			}
			set
			{ 
				Referent.TrackNumber = value;
			}
		}

		/// <summary>
		/// 録音年を取得/設定します.
		/// </summary>
		public int Year
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.Year; 
			}
			set
			{ 
				Referent.Year = value;
			}
		}

		/// <summary>
		/// ファイルの種別(MPEG-1Layer3 など)を取得します
		/// </summary>
		public string FileType
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.FileType;
			}
		}

		#region filename

		/// <summary>
		/// iPod 上のファイル名を取得します
		/// </summary>
		public string IPodFilename
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.IPodFilename;
			}
		}

		/// <summary>
		/// iPod 上のファイル名(/区切りの文字列)を取得します.
		/// </summary>
		public string IPodFilenameSlash
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.IPodFilenameSlash;
			}
		}

		/// <summary>
		/// iPod 上のファイルへのフルパス
		/// </summary>
		public string IPodFilenameFullPath
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.IPodFilenameFullPath;
			}
		}

		/// <summary>
		/// 拡張子を含まない iPod 上のファイル名を取得します.
		/// </summary>
		public string IPodFilenameWithoutExtension
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.IPodFilenameWithoutExtension;
			}
		}

		/// <summary>
		/// ローカルファイル名を取得します.
		/// </summary>
		public string LocalFilename
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.LocalFilename;
			}
		}
		
		#endregion

		/// <summary>
		/// ビットレートを取得します.
		/// 単位は bps です。
		/// </summary>
		public int BitRate
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.BitRate;
			}
			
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
				return Referent.DurationInMilliSeconds;
			}

		}

		/// <summary>
		/// 最終更新/作成日時を取得します
		/// </summary>
		public System.DateTime FileDate
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.FileDate;
			}
		}

		/// <summary>
		/// ファイル容量(byte 単位)を取得します
		/// </summary>
		public int FileSize 
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return Referent.FileSize;
			} 
		}

		/// <summary>
		/// MP3 タグなどの情報を再取得します
		/// </summary>
		/// <param name="force">true なら更新日時に関わらず強制的に再スキャンします。</param>
		public void RescanTags(bool force)
		{
			// Rescans the shared Song; the same exceptions as Song.RescanTags reach the caller.
			Referent.RescanTags(force);
		}

		/// <summary>
		/// MP3 タグなどの情報を再取得します.
		/// </summary>
		/// <param name="force">true なら更新日時に関わらず強制的に再スキャンします。</param>
		/// <param name="filename">このファイルから情報を取得します。</param>
		public void RescanTags(bool force, string filename)
		{
			Referent.RescanTags(force, filename);
		}

		/// <summary>
		/// 曲の mp3info 情報を返します。
		/// </summary>
		public IMp3Info Mp3Info
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return Referent.Mp3Info;
			}
		}

		/// <summary>
		/// Mpeg データから得られたハッシュ値を返します。
		/// 負なら無効値です。
		/// </summary>
		public long MpegDataCRC32
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return Referent.MpegDataCRC32;
			}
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
				return Referent.MpegFrequency;
			}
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
				return Referent.MpegFrameCount;
			}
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
				return Referent.MpegVersion;
			}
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
				return Referent.MpegAudioLayer;
			}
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
				return Referent.MpegChannels;
			}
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
				return Referent.MpegDataSize;
			}
		}

		
		/// <summary>
		/// Mpeg データのファイルからのオフセット
		/// </summary>
		public int MpegFramesFileOffset
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return Referent.MpegFramesFileOffset;
			}
		}

		/// <summary>
		/// ファイル状態を返す。
		/// </summary>
		public SongFileState FileState
		{ 
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return Referent.FileState;
			}
		}

		#endregion
	}
}
