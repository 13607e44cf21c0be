/*
 * Shows the songs of one folder as a details list and lets the user sort, select, copy, drag,
 * reorder, unlink and delete them. Setting FolderInfo rebuilds the rows through UpdateSongs: it
 * clears the list, returns to index order, then makes one row per SongInfo, with the SongInfo kept
 * in the row's Tag. The column captions in m_ColumnNames, the comparers in m_ItemComparers and the
 * cells that RefreshItem adds share one index order, so the three must stay aligned. A drop is
 * stored and run on the next tick of TimerDrop. Copy drops are handed to the folder to accept,
 * while Move drops reorder rows within the same folder and then renumber SongInfo indices. After a
 * change to the data, the code writes the database if it is unsaved and rebuilds the list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using Util=Britero.Lib;
using Britero.Lib;
using Britero.Lib.Mp3.Info;

using XPod.Core;

using XPod.GUI.Ini;

namespace XPod.GUI.Lib
{
	public class SongView : System.Windows.Forms.ListView
	{
		protected virtual void OnBeforeDeleteSongs( SongsDeleteEventArgs e ) {
			if( BeforeDeleteSongs != null ) {
				BeforeDeleteSongs( this, e );
			}
		}
		protected virtual void OnAfterDeleteSongs( SongsDeleteEventArgs e ) {
			if( AfterDeleteSongs != null ) {
				AfterDeleteSongs( this, e );
			}
		}
		protected virtual void OnBeforeUnlinkSongs( SongsDeleteEventArgs e ) {
			if( BeforeUnlinkSongs != null ) {
				BeforeUnlinkSongs( this, e );
			}
		}
		protected virtual void OnAfterUnlinkSongs( SongsDeleteEventArgs e ) {
			if( AfterUnlinkSongs != null ) {
				AfterUnlinkSongs( this, e );
			}
		}
		protected virtual void OnContentChanged( SimplePlayListEventArgs e ) {
			if( ContentChanged != null ) {
				ContentChanged( this, e );
			}
		}
		protected virtual void OnSelectedSongChanged( SimplePlayListEventArgs e ) {
			if( SelectedSongChanged != null ) {
				SelectedSongChanged( this, e );
			}
		}
		/// <summary>
		/// Fires only while a folder is set; the event args carry the folder, not the selected
		/// items, so handlers read the selection themselves.
		/// </summary>
		protected virtual void CallSelectedSongChanged() {
			if( this.FolderInfo != null ) {				
				SimplePlayListEventArgs e = new SimplePlayListEventArgs( this.FolderInfo );
				OnSelectedSongChanged( e );
			}
		}
		protected virtual void OnStatusMessage( string message ) {
			if( StatusMessage != null ) {
				MessageEventArgs e = new MessageEventArgs( message );
				StatusMessage( this, e );
			}
		}
		protected virtual void OnSongReorderModeChanged( ) {
			if( SongReorderModeChanged != null ) {
				SongReorderModeChanged( this, System.EventArgs.Empty );
			}
		}

		private System.Windows.Forms.Timer TimerDrop;

		/// <summary> 必要なデザイナ変数です。 </summary>
		private System.ComponentModel.IContainer components;

		public SongView() : base()
		{
			// この呼び出しはデザイナで必要です。
			InitializeComponent();

			MyInit();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.TimerDrop = new System.Windows.Forms.Timer(this.components);
			// 
			// TimerDrop
			// 
			this.TimerDrop.Interval = 1;
			this.TimerDrop.Tick += new System.EventHandler(this.TimerDrop_Tick);
			// 
			// SongView
			// 
			this.AllowColumnReorder = true;
			this.AllowDrop = true;
			this.FullRowSelect = true;
			this.View = System.Windows.Forms.View.Details;
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.SongView_DragOver);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.SongView_DragDrop);
			this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.SongView_QueryContinueDrag);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.SongView_DragEnter);
			this.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.SongView_ColumnClick);
			this.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.SongView_ItemDrag);
			this.DragLeave += new System.EventHandler(this.SongView_DragLeave);
			this.SelectedIndexChanged += new System.EventHandler(this.SongView_SelectedIndexChanged);
		}
		#endregion

		private void MyInit( )
		{
		}

		#region Persistence

		/// <summary>
		/// Writes one width and one display position per column, under keys such as "columnWidth0"
		/// and "columnOrder0". Columns are taken in index order, so the layout only fits a list
		/// with the same column set.
		/// </summary>
		public void SaveLayout( XPod.GUI.Ini.IIniSection section ) {
			int nColumn = this.Columns.Count;
			// GetColumnOrder asks the native control, which needs a created handle and at least
			// one column.
			int[] columnOrder = this.GetColumnOrder();
			for( int i=0; i<nColumn; ++i ) {
				section[ "columnWidth" + i ].Write( this.Columns[i].Width );
				section[ "columnOrder" + i ].Write( columnOrder[i] );
			}
		}

		/// <summary>
		/// Missing keys fall back to a width of 30 and the identity order. For example, with three
		/// columns and nothing saved, the order becomes [0,1,2].
		/// </summary>
		public void RestoreLayout( XPod.GUI.Ini.IIniSection section ) {
			int nColumn = this.Columns.Count;
			int[] columnOrder = new int[nColumn];
			for( int i=0; i<nColumn; ++i ) {
				this.Columns[i].Width = section[ "columnWidth" + i ].GetInt32( 30 );
				columnOrder[i] = section["columnOrder"+i].GetInt32( i );
			}
			// The whole order array goes to the control in one call, because SetColumnOrder
			// replaces the full display order at once.
			this.SetColumnOrder( columnOrder );
		}

		#endregion

		#region Properties
		[ Browsable( false ) ]
		public XPod.Core.XPodDb XPodDb {
			get {
				if( m_FolderInfo == null ) {
					return null;
				}
				return m_FolderInfo.XPodDb;
			}
		}
		private FolderInfo m_FolderInfo = null;
		[ Browsable( false ) ]
		public FolderInfo FolderInfo {
			get { return m_FolderInfo; }
			// Assigning always reloads the list, even when the value is the same folder, which
			// also drops the selection and any sort.
			set {
				m_FolderInfo = value;

				this.UpdateSongs();
			}
		}

		[ Browsable( false ) ]
		public SongInfo[] SongInfos {
			get {
				return m_SongInfos;
			}
		}
		private SongInfo[] m_SongInfos = null;
		/// <summary>
		/// Called only from UpdateSongs, so the snapshot matches the rows that were just built.
		/// </summary>
		private void UpdateSongInfos( ) {
			m_SongInfos = 
				( this.FolderInfo != null )
				? this.FolderInfo.GetSongs()
				: null;
		}

		private bool m_SongReorderMode = false;
		[ Browsable( false ) ]
		public bool SongReorderMode {
			get {
				return m_SongReorderMode;
			}
			// Turning the mode on re-sorts the rows by SongInfo index, so a drag works on the
			// folder's real order. Turning it off leaves the rows as they are. An unchanged value
			// returns early, which keeps SortSongs and this setter from calling each other in a
			// loop.
			set {
				if( m_SongReorderMode == value ) {
					return;
				}
				m_SongReorderMode = value;

				if( m_SongReorderMode ) {
					SortSongs( -1 );
				}
				OnSongReorderModeChanged();
			}
		}
		#endregion

		#region Events
		public event SongsDeleteEventHandler BeforeDeleteSongs;
		public event SongsDeleteEventHandler AfterDeleteSongs;
		public event SongsDeleteEventHandler BeforeUnlinkSongs;
		public event SongsDeleteEventHandler AfterUnlinkSongs;
		public event PlayListContentChangedEventHandler ContentChanged;
		public event PlayListContentChangedEventHandler SelectedSongChanged;
		public event MessageEventHandler StatusMessage;
		public event System.EventHandler SongReorderModeChanged;
		#endregion

		#region Column things

		/// <summary>
		/// The index of each caption is the index of its comparer in m_ItemComparers and of its
		/// cell as added in RefreshItem. A leading "-" marks a right-aligned column and is removed
		/// by SetColumns before display.
		/// </summary>
		private static string[] m_ColumnNames = new string[] {
			"タイトル", "アーティスト", "アルバム", "-トラック", "作曲者", "ジャンル", "-年", "-ビットレート", "-曲長",
			"-サイズ", "-ファイル日付", "ファイル名",
			"-サンプリングレート", "-フレーム数", "MPEGバージョン", "レイヤ", "チャンネルモード", "CRC", "-データサイズ",
			"-データオフセット", "状態"
		};
		/// <summary>
		/// Entry i sorts column i: for example, entry 7 compares bit rates and entry 8 compares
		/// durations, matching the captions and cells at those places.
		/// </summary>
		private static ItemComparer[] m_ItemComparers = new ItemComparer[] {
			ItemComparer.TitleComparer,
			ItemComparer.ArtistComparer,
			ItemComparer.AlbumComparer,
			ItemComparer.TrackNumberComparer,
			ItemComparer.ComposerComparer,
			ItemComparer.GenreComparer,
			ItemComparer.YearComparer,
			ItemComparer.BitRateComparer,
			ItemComparer.LengthComparer,
			ItemComparer.FileSizeComparer,
			ItemComparer.FileDateComparer,
			ItemComparer.FileNameComparer,
			ItemComparer.MpegSamplingRateComparer,
			ItemComparer.MpegFrameCountComparer,
			ItemComparer.MpegVersionComparer,
			ItemComparer.MpegAudioLayerComparer,
			ItemComparer.MpegAudioChannelComparer,
			ItemComparer.MpegDataCRCComparer,
			ItemComparer.MpegDataSizeComparer,
			ItemComparer.MpegFramesFileOffsetComparer,
			ItemComparer.SongFileStateComparer
		};

		/// <summary>
		/// Restores the folder order by comparing SongInfo.Index values. Those indices are set by
		/// the SongInfo code and renumbered after a reorder.
		/// </summary>
		private class IndexItemComparer : IComparer {
			public static IndexItemComparer Default = new IndexItemComparer( );
			private IndexItemComparer() : base() {
			}
			public int Compare( object o1, object o2 ) {
				SongInfo s1 = (SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag;
				SongInfo s2 = (SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag;
				return s1.Index - s2.Index;
			}
		}
		/// <summary>
		/// Base comparer for ListViewItems whose Tag is a SongInfo. Each subclass compares one
		/// field first and falls back to DefaultComparer on a tie, so the order stays stable and
		/// readable within equal values.
		/// </summary>
		private class ItemComparer : IComparer {
			public static ItemComparer Default = new ItemComparer( );
			public static ItemComparer TitleComparer = new TitleComparerImpl( );
			public static ItemComparer ArtistComparer = new ArtistComparerImpl( );
			public static ItemComparer AlbumComparer = new AlbumComparerImpl();
			public static ItemComparer TrackNumberComparer = new TrackNumberComparerImpl();
			public static ItemComparer ComposerComparer = new ComposerComparerImpl();
			public static ItemComparer GenreComparer = new GenreComparerImpl();
			public static ItemComparer YearComparer = new YearComparerImpl();
			public static ItemComparer LengthComparer = new LengthComparerImpl();
			public static ItemComparer FileSizeComparer = new FileSizeComparerImpl();
			public static ItemComparer FileDateComparer = new FileDateComparerImpl();
			public static ItemComparer FileNameComparer = new FileNameComparerImpl();
			public static ItemComparer BitRateComparer = new BitRateComparerImpl();
			public static ItemComparer MpegSamplingRateComparer = new MpegSamplingRateComparerImpl();
			public static ItemComparer MpegFrameCountComparer = new MpegFrameCountComparerImpl();
			public static ItemComparer MpegVersionComparer = new MpegVersionComparerImpl();
			public static ItemComparer MpegAudioLayerComparer = new MpegAudioLayerComparerImpl();
			public static ItemComparer MpegAudioChannelComparer = new MpegAudioChannelComparerImpl();
			public static ItemComparer MpegDataCRCComparer = new MpegDataCRCComparerImpl();
			public static ItemComparer MpegDataSizeComparer = new MpegDataSizeComparerImpl();
			public static ItemComparer MpegFramesFileOffsetComparer = new MpegFramesFileOffsetComparerImpl();
			public static ItemComparer SongFileStateComparer = new SongFileStateComparerImpl();
			
			protected ItemComparer() : base()
			{
			}
			public virtual int Compare( object o1, object o2 ) {
				ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
				ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
				return DefaultComparer( s1, s2 );
			}
			/// <summary>
			/// Tie-break order is artist, year, album, track number, then title, and strings
			/// compare without case. For example, two songs by the same artist order by year, then
			/// album, and so on.
			/// </summary>
			protected int DefaultComparer( ISong s1, ISong s2 ) {
				int i;
				i = String.Compare( s1.Artist, s2.Artist, true );
				if( i != 0 ) return i;
				i = s1.Year-s2.Year;
				if( i != 0 ) return i;
				i = String.Compare( s1.Album, s2.Album, true );
				if( i != 0 ) return i;
				i = s1.TrackNumber-s2.TrackNumber;
				if( i != 0 ) return i;
				i = String.Compare( s1.Title, s2.Title, true );
				if( i != 0 ) return i;
				return 0;
			}

			/// <summary>
			/// Reverse overrides this and Reversed, so a caller can tell which column comparer sits
			/// underneath and which direction it sorts.
			/// </summary>
			public virtual ItemComparer BaseComparer {
				get {
					return this;
				}
			}
			public virtual bool Reversed {
				get {
					return false;
				}
			}

			public static ItemComparer GetReversed( ItemComparer org ) {
				return new Reverse( org );
			}
		
			/// <summary>
			/// Wraps a comparer and negates its result, which flips both the main field and the
			/// DefaultComparer tie-break.
			/// </summary>
			private class Reverse : ItemComparer {
				private ItemComparer m_Base;

				public Reverse( ItemComparer org ) : base() {
					if( org == null ) {
						throw EF.ArgumentNullException("org");
					}
					m_Base = org;
				}

				public override ItemComparer BaseComparer {
					get {
						return m_Base;
					}
				}
				public override bool Reversed {
					get {
						return true;
					}
				}

				public override int Compare( object o1, object o2 ) {
					int orgResult = m_Base.Compare( o1, o2 );
					return -orgResult;
				}
			}
			private class TitleComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = String.Compare( s1.Title, s2.Title, true );
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}
			private class ArtistComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = String.Compare( s1.Artist, s2.Artist, true );
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}
			private class AlbumComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = String.Compare( s1.Album, s2.Album, true );
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}
			private class TrackNumberComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = s1.TrackNumber - s2.TrackNumber;
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class ComposerComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = String.Compare( s1.Composer, s2.Composer, true );
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class GenreComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = String.Compare( s1.Genre, s2.Genre, true );
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class YearComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = s1.Year - s2.Year;
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class LengthComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = s1.DurationInMilliSeconds - s2.DurationInMilliSeconds;
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class FileSizeComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = s1.FileSize - s2.FileSize;
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class FileDateComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					if( s1.FileDate > s2.FileDate ) return 1;
					if( s1.FileDate < s2.FileDate ) return -1;
					return DefaultComparer( s1, s2 );
				}
			}

			private class FileNameComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = String.Compare( s1.IPodFilenameFullPath, s2.IPodFilenameFullPath, true );
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class BitRateComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					int i = s1.BitRate - s2.BitRate;
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}

			private class MpegSamplingRateComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					IMp3Info i1 = s1.Mp3Info;
					IMp3Info i2 = s2.Mp3Info;
					// A song without MP3 info sorts before one with it. If both lack it, the songs
					// go straight to DefaultComparer. The same pattern is used by the next four
					// MPEG comparers.
					if( i1 != null || i2 != null ) {
						if( i1 == null ) return -1;
						if( i2 == null ) return 1;
						if( i1.MpegFrequency < i2.MpegFrequency ) return -1;
						if( i1.MpegFrequency > i2.MpegFrequency ) return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}

			private class MpegFrameCountComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					IMp3Info i1 = s1.Mp3Info;
					IMp3Info i2 = s2.Mp3Info;
					if( i1 != null || i2 != null ) {
						if( i1 == null ) return -1;
						if( i2 == null ) return 1;
						if( i1.MpegFrameCount < i2.MpegFrameCount ) return -1;
						if( i1.MpegFrameCount > i2.MpegFrameCount ) return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}

			private class MpegVersionComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					IMp3Info i1 = s1.Mp3Info;
					IMp3Info i2 = s2.Mp3Info;
					if( i1 != null || i2 != null ) {
						if( i1 == null ) return -1;
						if( i2 == null ) return 1;
						if( i1.MpegVersion < i2.MpegVersion ) return -1;
						if( i1.MpegVersion > i2.MpegVersion ) return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}
			private class MpegAudioLayerComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					IMp3Info i1 = s1.Mp3Info;
					IMp3Info i2 = s2.Mp3Info;
					if( i1 != null || i2 != null ) {
						if( i1 == null ) return -1;
						if( i2 == null ) return 1;
						if( i1.MpegLayer < i2.MpegLayer ) return -1;
						if( i1.MpegLayer > i2.MpegLayer ) return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}

			private class MpegAudioChannelComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					IMp3Info i1 = s1.Mp3Info;
					IMp3Info i2 = s2.Mp3Info;
					if( i1 != null || i2 != null ) {
						if( i1 == null ) return -1;
						if( i2 == null ) return 1;
						if( i1.MpegChannels < i2.MpegChannels ) return -1;
						if( i1.MpegChannels > i2.MpegChannels ) return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}

			private class MpegDataCRCComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					// Negative values are the ones RefreshItem shows as blank, and they sort
					// first. For example, -1 against 5 returns -1 before any numeric comparison.
					// The data size and offset comparers follow the same rule.
					if( s1.MpegDataCRC32 != s2.MpegDataCRC32 ) {
						if( s1.MpegDataCRC32 < 0 ) return -1;
						if( s2.MpegDataCRC32 < 0 ) return 1;
						if( s1.MpegDataCRC32 < s2.MpegDataCRC32 ) return -1;
						return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}

			private class MpegDataSizeComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					if( s1.MpegDataSize != s2.MpegDataSize ) {
						if( s1.MpegDataSize < 0 ) return -1;
						if( s2.MpegDataSize < 0 ) return 1;
						if( s1.MpegDataSize < s2.MpegDataSize ) return -1;
						return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}

			private class MpegFramesFileOffsetComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					if( s1.MpegFramesFileOffset != s2.MpegFramesFileOffset ) {
						if( s1.MpegFramesFileOffset < 0 ) return -1;
						if( s2.MpegFramesFileOffset < 0 ) return 1;
						if( s1.MpegFramesFileOffset < s2.MpegFramesFileOffset ) return -1;
						return 1;
					}
					return DefaultComparer( s1, s2 );
				}
			}

			private class SongFileStateComparerImpl : ItemComparer {
				public override int Compare( object o1, object o2 ) {
					ISong s1 = ((SongInfo)((System.Windows.Forms.ListViewItem)o1).Tag).Song;
					ISong s2 = ((SongInfo)((System.Windows.Forms.ListViewItem)o2).Tag).Song;
					// Orders by the numeric value of the FileState enum, not by the text shown in
					// the cell.
					int i = (int)s1.FileState - (int)s2.FileState;
					if( i != 0 ) return i;
					return DefaultComparer( s1, s2 );
				}
			}
		}

		/// <summary>
		/// Rebuilds every header at a width of 60, which drops any earlier width or order.
		/// RestoreLayout has to run afterwards to bring a saved layout back.
		/// </summary>
		public void SetColumns( ) {
			// Sorting indexes m_ItemComparers by column number, so a length mismatch would pick
			// the wrong comparer or run past the array.
			if( m_ColumnNames.Length != m_ItemComparers.Length ) {
				throw new System.ApplicationException("内部エラー: m_ColumnNames.Length != m_ItemComparers.Length");
			}

			this.Columns.Clear();
			for( int i=0; i<m_ColumnNames.Length; ++i ) {
				string colname = m_ColumnNames[i];
				System.Windows.Forms.HorizontalAlignment align = System.Windows.Forms.HorizontalAlignment.Left;
				// For example, "-年" becomes a right-aligned column captioned "年".
				if( colname.StartsWith( "-" ) ) {
					align = System.Windows.Forms.HorizontalAlignment.Right;
					colname = colname.Substring( 1 );
				}
				System.Windows.Forms.ColumnHeader hdr = new System.Windows.Forms.ColumnHeader();
				hdr.TextAlign = align;
				hdr.Text = colname;
				hdr.Width = 60;
				this.Columns.Add( hdr );	
			}
		}

		#region Reorder Header In Runtime

		/// <summary>
		/// Standard Win32 list-view message numbers for reading and writing the column display
		/// order.
		/// </summary>
		private const int LVM_FIRST = 0x1000;
		private const int LVM_SETCOLUMNORDERARRAY = LVM_FIRST + 58;
		private const int LVM_GETCOLUMNORDERARRAY = LVM_FIRST + 59;
		/// <summary>
		/// Fills an array of column indices in their on-screen order. For example, [2,0,1] means
		/// column 2 is shown leftmost.
		/// </summary>
		private unsafe int[] GetColumnOrder( ) {
			int[] colOrder = new int[ this.Columns.Count ];
			// Pinning keeps the array in place while the control writes through the pointer.
			// Taking the address of element 0 throws when there are no columns.
			fixed ( int* pColOrder = &colOrder[0] ) {
				Message m = Message.Create(this.Handle, LVM_GETCOLUMNORDERARRAY, 
					(IntPtr)colOrder.Length, (IntPtr)pColOrder );
				// The message goes through the control's own WndProc, which forwards it to the
				// native list view, with the count in wParam and the array pointer in lParam.
				this.WndProc(ref m);
			}
			return colOrder;
		}
		/// <summary>
		/// Copies the given order and pads any missing positions with their own index. For example,
		/// [1,0] with three columns becomes [1,0,2]; entries beyond the column count are ignored.
		/// </summary>
		private unsafe void SetColumnOrder( int[] orderArray ) {
			int[] colOrder = new int[ this.Columns.Count ];
			for( int i=0; i<colOrder.Length; ++i ) {
				if( i<orderArray.Length ) {
					colOrder[i] = orderArray[i];
				} else {
					colOrder[i] = i;
				}
			}

			fixed ( int* pColOrder = &colOrder[0] ) {
				Message m = Message.Create(this.Handle, LVM_SETCOLUMNORDERARRAY, 
					(IntPtr)colOrder.Length, (IntPtr)pColOrder );
				this.WndProc(ref m);
			}
		}
		#endregion
		#endregion


		#region Items stuffs
		/// <summary>
		/// The SongInfo sits in Tag so the comparers, GetSongInfo and the reorder code can reach
		/// the song from the row.
		/// </summary>
		private System.Windows.Forms.ListViewItem MakeItem( SongInfo si ) {
			System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem();
			item.Tag = si;
			this.RefreshItem( item );
			return item;
		}

		/// <summary>
		/// Numbers the rows 0, 1, 2, … in their current list order, so IndexItemComparer reproduces
		/// that order later. A row whose Tag is not a SongInfo is skipped and does not use up a
		/// number.
		/// </summary>
		private void SetSongInfoIndices( ) {
			int index = 0;
			foreach( ListViewItem item in this.Items ) {
				SongInfo si = GetSongInfo( item );
				if( si!=null ) {
					si.SetIndex( index++ );
				}
			}
		}

		/// <summary>
		///	呼び出し側での何らかの処理のために、公開メソッドにする。
		/// </summary>
		/// <remarks>
		/// テキストモードで、リソースの右クリックメニューを表示させて、「情報」を表示する場合など
		/// に使う。
		/// </remarks>
		public SongInfo GetSongInfo( System.Windows.Forms.ListViewItem item ) {
			// The as cast gives null instead of throwing when the Tag holds something else.
			SongInfo si = item.Tag as SongInfo;
			return si;
		}

		/// <summary>
		/// Returns an empty array rather than null when no folder is set. An entry is null for a
		/// selected row whose Tag is not a SongInfo.
		/// </summary>
		public SongInfo[] GetSelectedSongInfos( ) {
			if( this.FolderInfo == null ) {
				return new SongInfo[0];
			}
			System.Windows.Forms.ListView.SelectedListViewItemCollection items = this.SelectedItems;
			SongInfo[] sis = new SongInfo[ items.Count ];
			int i = 0;
			foreach( System.Windows.Forms.ListViewItem item in items ) {
				sis[i] = GetSongInfo( item );
				++i;
			}
			return sis;
		}

		/// <summary>
		/// Rewrites the cells of every row from its song without rebuilding the list, so row order
		/// and selection are kept.
		/// </summary>
		public void RefreshAllItems( ) { 

			if( this.FolderInfo == null ) {
				return;
			}
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			OnStatusMessage("曲一覧を更新中...");

			try {
				foreach( ListViewItem item in this.Items ) {
					this.RefreshItem( item );
				}
			} finally {
				this.EndUpdate();
				System.Windows.Forms.Cursor.Current = oldCursor;
				OnStatusMessage("");
			}
		}

		/// <summary>
		/// Rebuilds every cell from the song. Item.Text is the first column, and each Add fills the
		/// next column in m_ColumnNames order, so adding, removing or reordering a cell here must
		/// be matched in the captions and comparers.
		/// </summary>
		public void RefreshItem( System.Windows.Forms.ListViewItem item ) {
			item.SubItems.Clear();
			SongInfo si = (SongInfo)item.Tag;
			XPod.Core.ISong song = si.Song;
			item.Text = song.Title;
			// The image index comes from the SongInfo, not the song.
			item.ImageIndex = si.ImageIndex;
			item.SubItems.Add( song.Artist );
			item.SubItems.Add( song.Album );
			item.SubItems.Add( song.TrackNumber.ToString() );
			item.SubItems.Add( song.Composer );
			item.SubItems.Add( song.Genre );
			item.SubItems.Add( song.Year.ToString() );
			item.SubItems.Add( song.BitRate.ToString() );
			{
				// The duration is converted into a time of day so it can be formatted as m:ss, or
				// H:mm:ss from an hour on. For example, 245300 ms gives 4:05, with the
				// milliseconds dropped.
				System.DateTime d = System.DateTime.Today+new System.TimeSpan(0,0,0
					,(song.DurationInMilliSeconds/1000),(song.DurationInMilliSeconds%1000));
				item.SubItems.Add( d.ToString(song.DurationInMilliSeconds >= 3600000 ? "H:mm:ss" : "m:ss") );
			}
			item.SubItems.Add( song.FileSize.ToString("#,##0") );
			item.SubItems.Add( song.FileDate.ToString("yyyy/MM/dd HH:mm:ss") );
			item.SubItems.Add( song.IPodFilenameFullPath );
			// A negative MPEG value is shown as an empty cell. The same rule holds for each MPEG
			// field below.
			if( song.MpegFrequency >= 0 ) {
				item.SubItems.Add( song.MpegFrequency.ToString("#,##0") );
			} else {
				item.SubItems.Add( "" );
			}
			if( song.MpegFrameCount >= 0 ) {
				item.SubItems.Add( song.MpegFrameCount.ToString("#,##0") );
			} else {
				item.SubItems.Add( "" );
			}
			if( song.MpegVersion >= 0 ) {
				item.SubItems.Add( song.MpegVersion.ToString() );
			} else {
				item.SubItems.Add( "" );
			}
			if( song.MpegAudioLayer >= 0 ) {
				item.SubItems.Add( song.MpegAudioLayer.ToString() );
			} else {
				item.SubItems.Add( "" );
			}
			if( song.MpegChannels >= 0 ) {
				item.SubItems.Add( song.MpegChannels.ToString() );
			} else {
				item.SubItems.Add( "" );
			}
			if( song.MpegDataCRC32 >= 0 ) {
				// The CRC appears in uppercase hexadecimal without leading zeros.
				item.SubItems.Add( song.MpegDataCRC32.ToString("X") );
			} else {
				item.SubItems.Add( "" );
			}
			if( song.MpegDataSize >= 0 ) {
				item.SubItems.Add( song.MpegDataSize.ToString("#,##0") );
			} else {
				item.SubItems.Add( "" );
			}
			if( song.MpegFramesFileOffset >= 0 ) {
				item.SubItems.Add( song.MpegFramesFileOffset.ToString("#,##0") );
			} else {
				item.SubItems.Add( "" );
			}

			item.SubItems.Add( song.FileState.ToString() );
		}
		#endregion

		#region List Update stuffs
		/// <summary>
		/// A return inside the try still runs the finally, so the cursor, the update lock and the
		/// status text are always restored.
		/// </summary>
		public void UpdateSongs() {
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			OnStatusMessage("曲一覧を更新中...");

			this.BeginUpdate();
			try {
				this.Items.Clear();

				// 範囲選択をクリアするので呼ばなければならない
				CallSelectedSongChanged();
				// Leaving reorder mode and sorting by index on the now empty list resets
				// m_CurrentSortColumn to -1. A new folder therefore starts unsorted, in folder
				// order.
				this.SongReorderMode = false;
				this.SortSongs( -1 );

				if( this.FolderInfo == null ) {
					return;
				}
				this.UpdateSongInfos();
				SongInfo[] sis = this.SongInfos;
				if( sis == null ) {
					return;
				}

				// More than 100 songs also sets the control's own wait cursor; the finally puts it
				// back to Default.
				if( this.SongInfos.Length > 100 ) {
					this.Cursor = Cursors.WaitCursor;
				}
				foreach( SongInfo si in sis ) {
					this.Items.Add( MakeItem( si ) );
				}
			} finally {
				this.Cursor = Cursors.Default;
				this.EndUpdate();
				System.Windows.Forms.Cursor.Current = oldCursor;
				OnStatusMessage("");
			}
		}

		/// <summary>
		/// Selects row by row, so SelectedIndexChanged, and with it SelectedSongChanged, can fire
		/// once per row.
		/// </summary>
		public void SelectAll() {
			if( this.FolderInfo == null ) {
				return;
			}
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			OnStatusMessage("全ての曲を選択...");

			try {
				foreach( ListViewItem item in this.Items ) {
					item.Selected = true;
				}
			} finally {
				this.EndUpdate();
				System.Windows.Forms.Cursor.Current = oldCursor;
				OnStatusMessage("");
			}
		}
		#endregion

		#region Delete operations
		/// <summary>
		/// Takes a snapshot of the selected SongInfos before any handler or operation changes the
		/// list.
		/// </summary>
		private SongInfo[] PrepareDelete( ) {

			OnStatusMessage("削除の準備をしています...");
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			SongInfo[] sis = null;
			try {
				sis = this.GetSelectedSongInfos();
			} finally {
				OnStatusMessage("");
				System.Windows.Forms.Cursor.Current = oldCursor;
				OnStatusMessage("");
			}
			return sis;
		}

		/// <summary>
		/// Does nothing without a folder or when the folder does not allow unlinking, which matches
		/// GetCanUnlink. A handler of BeforeUnlinkSongs can cancel by setting Cancel on the shared
		/// args.
		/// </summary>
		public void UnlinkSelectedItems() {
			if( this.FolderInfo == null ) {
				return;
			}
			if( !this.FolderInfo.SongUnlinkable ) {
				return;
			}

			FolderInfo folderInfo = this.FolderInfo;
			SongInfo[] deletingSongInfos = PrepareDelete();
			SongsDeleteEventArgs ev = new  SongsDeleteEventArgs( folderInfo, deletingSongInfos );
			OnBeforeUnlinkSongs( ev );
			if( ev.Cancel ) {
				return;
			}
			try {
				// Any exception is reported through Common.Error and not rethrown, so
				// AfterUnlinkSongs is still raised after a failed run.
				FormProcessing.Start( this.FindForm(), folderInfo.GetSongUnlinker( deletingSongInfos ) );
			} catch( Exception ex ) {
				Common.Error( ex );
			} finally {
				// Runs even after a failure: unsaved changes are written and the list is rebuilt
				// from the folder, so the rows match the stored data.
				if( !this.XPodDb.Saved  ) {
					this.XPodDb.Write();
				}
				this.UpdateSongs();
			}

			OnAfterUnlinkSongs( ev );
		}
		/// <summary>
		/// Follows the same steps as UnlinkSelectedItems, gated by SongDeletable and using the
		/// folder's deleter, with its own before and after events.
		/// </summary>
		public void DeleteSelectedItems() {
			if( this.FolderInfo == null ) {
				return;
			}
			if( !this.FolderInfo.SongDeletable ) {
				return;
			}
			
			FolderInfo folderInfo = this.FolderInfo;
			SongInfo[] deletingSongInfos = PrepareDelete();
			SongsDeleteEventArgs ev = new  SongsDeleteEventArgs( folderInfo, deletingSongInfos );
			OnBeforeDeleteSongs( ev );
			if( ev.Cancel ) {
				return;
			}
			try {
				FormProcessing.Start( this.FindForm(), folderInfo.GetSongDeleter( deletingSongInfos ) );
			} catch( Exception ex ) {
				Common.Error( ex );
			} finally {
				// The database is written and the list rebuilt even when deleting failed, and
				// AfterDeleteSongs fires in either case because the exception is caught.
				if( !this.XPodDb.Saved  ) {
					this.XPodDb.Write();
				}
				this.UpdateSongs();
			}

			OnAfterDeleteSongs( ev );
		}
		#endregion

		#region Copy/cut/paste stuffs

		public bool GetCanCopy() {
			return this.SelectedItems.Count > 0;
		}

		public bool GetCanCopyAsText() {
			return this.SelectedItems.Count > 0;
		}
		/// <summary>
		/// Kept consistent with the guards in DeleteSelectedItems, so a command enabled by this
		/// check is not silently ignored.
		/// </summary>
		public bool GetCanDelete() {
			return ( this.SelectedItems.Count > 0 && this.FolderInfo != null &&
				this.FolderInfo.SongDeletable );
		}

		public bool GetCanUnlink() {
			return ( this.SelectedItems.Count > 0 && this.FolderInfo != null &&
				this.FolderInfo.SongUnlinkable );
		}

		/// <summary>
		/// Puts on the clipboard both the file paths of the selected songs and the song data tied
		/// to this folder.
		/// </summary>
		public void Copy() {
			MyClipboard.Set( this.MakeDataObject(true ) );
		}

		public void CopyAsText() {
			MyClipboard.Set( this.GetSongInfoAsText() );
		}

		/// <summary>
		/// Song data is always set, while file paths are added only when includeFileDrop is true. A
		/// reorder drag passes false, so only the in-app song data and the row objects travel.
		/// </summary>
		private DataObjectEx MakeDataObject( bool includeFileDrop ) {
			OnStatusMessage("コピーデータ作成中...");
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			try {
				ListView.SelectedListViewItemCollection items = this.SelectedItems;
				int n = items.Count;
				DataObjectEx dao = new DataObjectEx();
				SongInfo[] sis = new SongInfo[ n ];
				string[] filenames = new string[ n ];
				int i = 0;
				foreach( ListViewItem item in items ) {
					SongInfo si = GetSongInfo( item );
					sis[i] = si;
					// Uses the song's IPodFilenameFullPath as the path offered for a file drop.
					filenames[i] = si.Song.IPodFilenameFullPath;
				
					i++;
				}
				if( includeFileDrop ) {
					dao.SetFilenames( filenames );
				}
				dao.SetSongData( new SongDataItem( this.FolderInfo, sis ) );
				return dao;
			} finally {
				System.Windows.Forms.Cursor.Current = oldCursor;
				OnStatusMessage("");
			}
		}
		/// <summary>
		/// Produces one tab-separated header line of captions, then one line per selected row, each
		/// ending in CRLF. Cells follow column index order, not the on-screen order.
		/// </summary>
		private string GetSongInfoAsText( ) {
			OnStatusMessage("コピーデータ作成中...");
			System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			try {
				ListView.SelectedListViewItemCollection items = this.SelectedItems;
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				int ns = this.Columns.Count;
				for( int j=0; j<ns; ++j ) {
					if( j > 0 ) {
						sb.Append( '\t' );
					}
					sb.Append( this.Columns[ j ].Text );
				}
				sb.Append( "\r\n" );
				foreach( ListViewItem item in items ) {
					sb.Append( item.Text );
					for( int j = 1; j<ns; ++j ) {
						sb.Append( '\t' );
						// SubItems[j] holds column j, because RefreshItem adds one cell per column
						// after item.Text.
						sb.Append( item.SubItems[j].Text );
					}
					sb.Append( "\r\n" );
				}
				string dao = sb.ToString();
				return dao;
			} finally {
				System.Windows.Forms.Cursor.Current = oldCursor;
				OnStatusMessage("");
			}
		}
		#endregion

		#region Drag-Drop stuffs

		/// <summary>
		/// In reorder mode the drag offers only Move and carries the selected rows themselves.
		/// Otherwise it offers Copy with file paths, so other targets can take the files.
		/// </summary>
		private void SongView_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {
			if( this.SongReorderMode ) {
				DataObjectEx dao = MakeDataObject(false);
				System.Windows.Forms.ListViewItem[] selectedItems 
					= new System.Windows.Forms.ListViewItem[ this.SelectedItems.Count ];
				int j = 0;
				foreach( System.Windows.Forms.ListViewItem item in this.SelectedItems ) {
					selectedItems[j++] = item;
				}
				dao.SetAnyObject( selectedItems );
				this.DoDragDrop( dao.GetDataObject(), DragDropEffects.Move );
			} else {
				DataObjectEx dao = MakeDataObject(true);
				this.DoDragDrop( dao.GetDataObject(), DragDropEffects.Copy );
			}
		}

		/// <summary>
		/// The folder builds the accepter from the dropped data. Afterwards the database is saved
		/// if needed, the list is rebuilt and ContentChanged fires, even when accepting failed.
		/// </summary>
		private void AcceptDataObject( DataObjectEx obj ) {
			try {
				FormProcessing.Start( this.FindForm(), this.FolderInfo.GetAccepter( obj ) );
			} catch( Exception ex ) {
				Common.Error( ex );
			} finally {
				if( !this.XPodDb.Saved  ) {
					this.XPodDb.Write();
				}
				this.UpdateSongs();

				SimplePlayListEventArgs ev = new SimplePlayListEventArgs( this.FolderInfo );
				OnContentChanged( ev );
			}
		}
	
		// 0 未満のもの以外に落とせば、ドロップ可能となる・・・ はず。
		private int GetMoveTarget( System.Windows.Forms.DragEventArgs e ) {
			if( this.FolderInfo == null ) {
				return -1;
			}
			DataObjectEx dao = new DataObjectEx( e.Data );
			if( dao.SongDataItem == null ) {
				return -1;
			}
			if( dao.SongDataItem.FolderInfo != this.FolderInfo ) {
				return -1;
			}
			if( !this.FolderInfo.SongReorderable ) {
				return -1;
			}
			System.Drawing.Point p 
				= this.PointToClient( new System.Drawing.Point( e.X, e.Y ) );
			// A pointer below the last row or over empty space finds no row, so the drop goes to
			// the end of the list.
			ListViewItem targetItem = this.GetItemAt( p.X, p.Y );
// Using EnsureVisible mothod on ListViewItem(1) is slow, so I add following code.
			if( targetItem == null ) {
				return this.Items.Count;
			}
			// While dragging, the neighbouring row is scrolled into view so the list follows the
			// pointer. For example, with Height 400 and p.Y 300, diffH is 100, which is in the
			// lower half, so the row after the target is shown.
			int diffH = this.Height - p.Y;
			if( diffH < (this.Height/2) && diffH > 0 ) {
				ListViewItem item = this.GetItemAt( p.X, p.Y );
				int index = item.Index;
				if( index < (this.Items.Count-1) ) 
					this.Items[index+1].EnsureVisible();
			}
			// In the upper half the row before the target is shown, unless the target is already
			// the first row.
			if( diffH > (this.Height/2) && diffH < this.Height ) {
				ListViewItem item = this.GetItemAt( p.X, p.Y );
				int index = item.Index;
				if( index > 0 ) 
					this.Items[index-1].EnsureVisible();
			}
// Using EnsureVisible method was slow, so I add the code above.
			if( targetItem.Selected ) {
				return -1;
			}
			targetItem.EnsureVisible();
			// Focusing the target row marks where the songs will land while the pointer moves.
			targetItem.Focused = true;
			return targetItem.Index;
		}

		// ドロップ可能かどうかの設定
		private void CheckDrop( System.Windows.Forms.DragEventArgs e ) {
			e.Effect = System.Windows.Forms.DragDropEffects.None;
			if( this.FolderInfo == null ) {
				return;
			}
			DataObjectEx dao = new DataObjectEx( e.Data );
			if( ( e.AllowedEffect & DragDropEffects.Copy ) != 0 ) {
				if( !this.FolderInfo.Acceptable( dao ) ) {
					return;
				}
				e.Effect = DragDropEffects.Copy;
			} else if( ( e.AllowedEffect & DragDropEffects.Move ) != 0 ) {
				if( this.GetMoveTarget( e ) < 0 ) {
					return;
				}
				e.Effect = DragDropEffects.Move;
			}
		}

		private void SongView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
			this.CheckDrop( e );
		}

		private void SongView_DragLeave(object sender, System.EventArgs e) {
			// アイテムに付けたフォーカスを消してはいけない・・・多分
		}

		private void SongView_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			this.CheckDrop( e );
		}
		#endregion

		#region Drop stuffs

		// ここはポーリング回避のためにタイマーで実行します
		private System.Windows.Forms.DragEventArgs
			m_DragDropEventArg = null;
		/// <summary>
		/// Only one drop can be pending. A second drop that arrives before the timer fires is
		/// ignored.
		/// </summary>
		private void SongView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			if( m_DragDropEventArg != null ) {
				return;
			}
			m_DragDropEventArg = e;
			// Running the work on the timer lets the drag-and-drop call return first, so a long
			// accept or reorder does not hold up the drag source.
			this.TimerDrop.Start();
		}

		private void TimerDrop_Tick(object sender, System.EventArgs e) {
			// The timer is stopped first so it fires only once per drop.
			this.TimerDrop.Enabled = false;

			if( m_DragDropEventArg == null ) {
				return;
			}
			try {
				// Uses the same Copy-first rule as CheckDrop. The move target is worked out again
				// from the stored pointer position, and the drop is dropped if that is now
				// refused.
				if( ( m_DragDropEventArg.AllowedEffect & DragDropEffects.Copy ) != 0 ) {
					this.AcceptDataObject( new DataObjectEx( m_DragDropEventArg.Data ) );
				} else {
					int index = this.GetMoveTarget( m_DragDropEventArg ); 
					if( index < 0 ) {
						return;
					}
					DataObjectEx dao = new DataObjectEx( m_DragDropEventArg.Data );
					System.Windows.Forms.ListViewItem[] items = dao.AnyObject as System.Windows.Forms.ListViewItem[];
					// A move needs the row array put in by SongView_ItemDrag; data from any other
					// source does nothing here.
					if( items == null ) {
						return;
					}
					this.SongReorder( index, dao.SongDataItem, items );
				}
			} finally {
				// Clearing the stored args allows the next drop, whichever way this one ended.
				m_DragDropEventArg = null;
			}
		}

		/// <summary>
		/// Reorders the folder first, then makes the same move on the existing rows instead of
		/// rebuilding them, so the moved rows stay selected.
		/// </summary>
		private void SongReorder(int toIndex, SongDataItem item, System.Windows.Forms.ListViewItem[] fromItems ) {
			try {
				OnStatusMessage("曲を移動しています...");

				this.FolderInfo.ReorderSongs( toIndex, item.SongInfos );

				// 挿入したいノードより下のノードの Index を覚えておく
				System.Windows.Forms.ListViewItem insertedListViewItem = null;
				// The row at toIndex is remembered as an anchor because its index changes once the
				// moved rows are taken out. When toIndex equals Items.Count, there is no anchor
				// and the rows go to the end.
				if( toIndex < this.Items.Count ) {
					insertedListViewItem = this.Items[toIndex];
				}

				OnStatusMessage("曲一覧を更新中...");

				// 元の位置のノードを削除
				foreach( System.Windows.Forms.ListViewItem from in fromItems ) {
					this.Items.Remove( from );
				}

				// 挿入
				//
				int insertAt = this.Items.Count;
				if( insertedListViewItem != null ) {
					// Items から削除したので、ノードの位置が変わっている。
					insertAt = insertedListViewItem.Index;
				}
				// Moved rows are inserted together, in their selection order. For example, with
				// rows A B C D E, moving B and D to index 4 anchors on E; after removal E sits at
				// 2, so the result is A C B D E.
				foreach( System.Windows.Forms.ListViewItem from in fromItems ) {
					this.Items.Insert( insertAt++, from );
					from.Selected = true;
				}

			} catch( Exception ex ) {
				Common.Error( ex );
			} finally {
				// Renumbers the SongInfo indices from the new row order, even after an error, so a
				// later index sort shows what is on screen.
				SetSongInfoIndices();

				OnStatusMessage("");
			}
		}
		#endregion

		#region Item selection changes stuffs
		private void SongView_SelectedIndexChanged(object sender, System.EventArgs e) {
			CallSelectedSongChanged();
		}
		#endregion

		#region Sort stuffs

		private void SongView_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e) {
			// nop
		}

		/// <summary>
		/// -1 means the rows are in SongInfo index order. The ascending flag only matters once a
		/// column has been chosen.
		/// </summary>
		private int m_CurrentSortColumn = -1;
		private bool m_CurrentSortAscending = false;
		private void SongView_ColumnClick(object sender, ColumnClickEventArgs e) {
			SortSongs( e.Column );
		}
		/// <summary>
		/// A column outside the valid range sorts by SongInfo index and records -1. A valid column
		/// leaves reorder mode and sorts by that column.
		/// </summary>
		public void SortSongs( int column ) {
			if( column < 0 || column >= this.Columns.Count ) {
				column = -1;
				// Setting ListViewItemSorter already sorts the list in WinForms, and Sort runs it
				// again. Clearing the sorter afterwards keeps rows that are added or inserted
				// later from being placed automatically.
				this.ListViewItemSorter = IndexItemComparer.Default;
				this.Sort();
				this.ListViewItemSorter = null;
			} else {
				if( this.SongReorderMode ) {
					this.SongReorderMode = false;
				}

				ItemComparer comp = m_ItemComparers[column];

				// Clicking the same column again flips the direction, while a new column starts
				// ascending. For example, clicking column 3 twice gives descending; then clicking
				// column 5 gives ascending.
				if( m_CurrentSortColumn == column ) {
					m_CurrentSortAscending = !m_CurrentSortAscending;
				} else {
					m_CurrentSortAscending = true;
				}
				if( m_CurrentSortAscending == false ) {
					comp = ItemComparer.GetReversed( comp );
				}
				this.ListViewItemSorter = comp;
				this.Sort();
				this.ListViewItemSorter = null;
			}
			// The built-in sort order is turned off, so only these one-time sorts decide the row
			// order.
			this.Sorting = SortOrder.None;
			m_CurrentSortColumn = column;
		}
		/// <summary>
		/// False after an index sort or a reload; true after any column sort until the list is
		/// reloaded or sorted back by index.
		/// </summary>
		public bool IsItemSorted {
			get {
				return (m_CurrentSortColumn >= 0);
			}
		}

		#endregion
	}
}
