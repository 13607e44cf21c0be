/*
 * Models the folder tree of a music-library browser over an XPodDb. A Factory builds the Root and
 * Dummy folders. Root holds a playlists folder and a Browse folder, and Browse drills down through
 * genre, artist and album filter levels. Each folder answers capability questions (Renameable,
 * Deletable, Addable, SongDeletable, Acceptable and so on) that default to false, and the matching
 * action methods throw NotSupportedException unless a subclass overrides them. Song deletion,
 * unlinking and drop handling return IProcessing objects whose DoProcess walks the items through
 * StartNext. Playlist edits run at once and write the database in a finally block when it is
 * unsaved.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

using System.Windows.Forms;

using Britero.Lib;
using XPod.Core;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// Base folder node. Every folder keeps the Factory that built its tree, so child folders are
	/// created with the same factory and database.
	/// </summary>
	public abstract class FolderInfo : ItemInfo
	{
		protected static readonly FolderInfo[] EMPTY_FOLDERS = new FolderInfo[0];

		/// <summary>
		/// A drop payload that carries an empty file-drop list. It is used only to ask a folder
		/// whether it takes file drops in general.
		/// </summary>
		private static readonly DataObjectEx DummyFileDropDataObjectEx;

		static FolderInfo()
		{
			DataObject dataObject = new DataObject();
			dataObject.SetData(DataFormats.FileDrop, new string[0]);
			DummyFileDropDataObjectEx = new DataObjectEx(dataObject);
		}

		/// <summary>
		/// Owns one database and builds the Root and Dummy folders once, in its constructor; Root
		/// in turn builds the fixed top of the tree.
		/// </summary>
		public class Factory
		{
			private XPodDb m_XPodDb;

			public readonly FolderInfo Root;
			public readonly FolderInfo Dummy;

			public XPodDb XPodDb { get { return m_XPodDb; } }

			public Factory(XPodDb db)
			{
				if(db == null)
				{
					throw EF.ArgumentNullException("db");
				}

				this.m_XPodDb = db;
				this.Root = new Root(this, db);
				this.Dummy = new Dummy(this, db);
			}
		}

		private Factory m_Factory;
		public Factory FolderFactory { get { return m_Factory; } }

		/// <summary>
		/// Rejects a null factory; the database argument is passed to the ItemInfo base.
		/// </summary>
		protected FolderInfo(Factory f, XPodDb db) : base(db)
		{
			if(f == null)
			{
				throw EF.ArgumentNullException("f");
			}
			this.m_Factory = f;
		}

		public abstract string Name { get; }
		public virtual string Caption { get { return Name; } }

		public virtual int ImageIndex { get { return 0; } }
		public virtual int SelectedImageIndex { get { return 1; } }

		/// <summary>
		/// Appends a grouped song count to the name: Name "Rock" with 1234 songs gives "Rock
		/// (1,234)", and 0 songs gives "Rock (0)".
		/// </summary>
		protected string MakeCaption(int numOfSongs)
		{
			return String.Format("{0} ({1:#,##0})", Name, numOfSongs);
		}

		/// <summary>
		/// Wraps each song in a SongInfo that carries its position in enumeration order, so the
		/// array index and the stored index match. The array is sized from songs.Count before the
		/// loop.
		/// </summary>
		protected SongInfo[] GetSongInfos(ISongs songs)
		{
			SongInfo[] result = new SongInfo[songs.Count];
			int i = 0;
			foreach(ISong song in songs)
			{
				result[i] = new SongInfo(this.XPodDb, song, i);
				i++;
			}
			return result;
		}

		//-----------------------------------------------------------
		
		public virtual bool Renameable { get { return false; } }

		/// <summary>
		/// The base versions of these action methods throw, so a subclass that returns true from a
		/// capability property must also override the paired method.
		/// </summary>
		public virtual int Rename(string newName)
		{
			throw new NotSupportedException("内部エラー: サブクラスで Rename が実装されていません。");
		}

		public virtual bool Deletable { get { return false; } }

		public virtual void Delete()
		{
			throw new NotSupportedException("内部エラー: サブクラスで Delete が実装されていません。");
		}

		public virtual bool Addable { get { return false; } }

		public virtual int Add(string name, out FolderInfo newFolderInfo)
		{
			throw new NotSupportedException("内部エラー: サブクラスで Add が実装されていません。");
		}

		//-----------------------------------------------------------

		public virtual bool SongDeletable { get { return false; } }

		public virtual IProcessing GetSongDeleter(SongInfo[] songInfos)
		{
			throw new NotSupportedException("内部エラー: サブクラスで DeleteSong が実装されていません。");
		}

		//- - - - - - - - - - - - - - - - - - - - 

		public virtual bool SongUnlinkable { get { return false; } }

		public virtual IProcessing GetSongUnlinker(SongInfo[] songInfos)
		{
			throw new NotSupportedException("内部エラー: サブクラスで GetSongUnlinker が実装されていません。");
		}

		//- - - - - - - - - - - - - - - - - - - - 

		protected IProcessing GetCompleteSongDeleter(SongInfo[] songInfos)
		{
			// Shared by every folder whose song deletion removes songs from the whole library
			// rather than from one playlist.
			return new CompleteSongDeleter(XPodDb, songInfos);
		}

		/// <summary>
		/// Removes the Song behind each selected item from the database's song list, collecting
		/// failures instead of stopping.
		/// </summary>
		private class CompleteSongDeleter : ProcessingBase
		{
			private XPodDb m_XPodDb;
			private SongInfo[] m_SongInfos;

			/// <summary>
			/// The base is given one progress step per selected song.
			/// </summary>
			public CompleteSongDeleter(XPodDb db, SongInfo[] songInfos) : base("iPod から曲を削除", songInfos.Length)
			{
				if(db == null)
				{
					throw EF.ArgumentNullException("db");
				}
				if(songInfos == null)
				{
					throw EF.ArgumentNullException("songInfos");
				}
				this.m_XPodDb = db;
				this.m_SongInfos = songInfos;
			}

			public override void DoProcess()
			{
				ArrayList exes = new ArrayList();
				foreach(SongInfo songInfo in this.m_SongInfos)
				{
					// When StartNext returns false the loop ends, and songs already removed stay
					// removed.
					if(!this.StartNext(songInfo.Song.Title))
					{
						break;
					}
					// Remove is given the Song from the selected item's Referent, not the item
					// itself, so the same path serves items listed from the library and from a
					// playlist.
					Song song = songInfo.Song.Referent;
					try
					{
						this.m_XPodDb.Songs.Remove(song);
					}
					catch(XPodFileCannotRemoveException ex)
					{
						exes.Add(ex);
					}
					catch(Exception ex)
					{
						exes.Add(ex);
					}
				}
				// All collected errors become one AppInvalidOperationException whose message joins
				// each error's text with newlines. One failure does not stop the rest, and the
				// caller still sees every failure.
				if(exes.Count > 0)
				{
					System.Text.StringBuilder sb = new StringBuilder();
					string delimiter = "";
					foreach(Exception ex in exes)
					{
						sb.Append(delimiter);
						sb.Append(Common.GetErrorMessage(ex));
						delimiter = "\n";
					}
					throw new AppInvalidOperationException(sb.ToString());
				}
			}
		}

		//-----------------------------------------------------------

		public bool FileAcceptable { get {
										  // Probes Acceptable with the static empty file-drop
										  // payload. This tells whether the folder takes dropped
										  // files at all, without needing a real drag.
										  return Acceptable(DummyFileDropDataObjectEx);
									  } }

		/// <summary>
		/// Base folders accept nothing. The overrides pair this with GetAccepter, which throws for
		/// payloads that their Acceptable rejects.
		/// </summary>
		public virtual bool Acceptable(DataObjectEx dataObject)
		{
			return false;
		}

		public virtual IProcessing GetAccepter(DataObjectEx dataObject)
		{
			throw new NotSupportedException("内部エラー: サブクラスで GetAccepter が実装されていません。");
		}

		//- - - - - - - - - - - - - - - - - - - - 

		protected IProcessing GetFileAccepter(PlayList list, string[] filenames)
		{
			// With a null list the files are only added to the library; with a playlist, the list
			// also gets a reference to each added song.
			return new FileAccepter(this.XPodDb, filenames, list);
		}

		private class FileAccepter : ProcessingBase
		{
			private XPodDb m_XPodDb;
			private string[] m_Filenames;
			private PlayList m_PlayList;

			private bool m_SkipIfSongAlreadyExistsInPlayList = false;

			/// <summary>
			/// The base is given one progress step per file.
			/// </summary>
			public FileAccepter(XPodDb db, string[] filenames, PlayList list) : base("ファイルの追加", filenames.Length)
			{
				if(db == null)
				{
					throw EF.ArgumentNullException("db");
				}
				if(filenames == null)
				{
					throw EF.ArgumentNullException("filenames");
				}
				this.m_XPodDb = db;
				this.m_Filenames = filenames;
				this.m_PlayList = list;

				// A song cannot be found in the playlist without a search, so the flag counts only
				// while SongFindOptions is not None.
				this.m_SkipIfSongAlreadyExistsInPlayList = INI.Instance.SkipIfSongAlreadyExistsInPlayList
					&& INI.Instance.SongFindOptions != SongFinder.FindOptions.None;
				// Each entry is overwritten in place with the result of
				// ShellLink.GetTargetFilename. The array is the caller's own, so the caller sees
				// the rewritten names too.
				for(int i = 0; i < this.m_Filenames.Length; i++)
				{
					this.m_Filenames[i] = Britero.Lib.WinUtil.ShellLink.GetTargetFilename(this.m_Filenames[i]);
				}
			}

			public override void DoProcess()
			{
				ArrayList exes = new ArrayList();
				foreach(string filename in this.m_Filenames)
				{
					if(!this.StartNext(filename))
					{
						break;
					}
					try
					{
						// AddNewSong runs even when the playlist add is later skipped. The
						// duplicate scan compares the returned Song with each playlist reference's
						// Referent, so only that same object counts as already present.
						Song song = this.m_XPodDb.Songs.AddNewSong(filename);
						if(this.m_PlayList != null)
						{
							bool doAdd = true;
							if(this.m_SkipIfSongAlreadyExistsInPlayList)
							{
								foreach(SongRef sref in this.m_PlayList.Songs)
								{
									if(sref.Referent == song)
									{
										doAdd = false;
										break;
									}
								}
							}
							if(doAdd)
							{
								this.m_PlayList.Songs.Add(song.CreateReference());
							}
						}
					}
					catch(Exception ex)
					{
						// A failure for one file is recorded and the next file is tried. All the
						// messages are raised together after the loop.
						exes.Add(ex);
					}
				}
				if(exes.Count > 0)
				{
					System.Text.StringBuilder sb = new StringBuilder();
					string delimiter = "";
					foreach(Exception ex in exes)
					{
						sb.Append(delimiter);
						sb.Append(Common.GetErrorMessage(ex));
						delimiter = "\n";
					}
					throw new AppInvalidOperationException(sb.ToString());
				}
			}
		}

		//-----------------------------------------------------------

		public virtual bool SongReorderable { get { return false; } }

		public virtual void ReorderSongs(int toIndex, SongInfo[] fromSongInfos)
		{
			throw new NotSupportedException("内部エラー: サブクラスで Reorder が実装されていません。");
		}

		//-----------------------------------------------------------

		public virtual bool HasSubFolder { get { return false; } }

		public virtual FolderInfo[] GetSubFolders()
		{
			throw new NotSupportedException("内部エラー: サブクラスで GetSubFolders が実装されていません。");
		}

		//-----------------------------------------------------------

		public virtual SongInfo[] GetSongs()
		{
			return null;
		}

		/// <summary>
		/// Only PlayListFolder returns a list here; other folders return null.
		/// PlayListFolder.Acceptable depends on this when it compares a drag source with itself.
		/// </summary>
		public virtual PlayList GetPlayList()
		{
			return null;
		}

		//-----------------------------------------------------------

		public class Dummy : FolderInfo
		{
			/// <summary>
			/// Placeholder folder built by the factory. Its name is fixed, and its GetSongs throws
			/// instead of listing songs.
			/// </summary>
			public Dummy(Factory f, XPodDb db) : base(f,db)
			{
			}

			public override string Name { get { return "*dummy*"; } }

			public override SongInfo[] GetSongs()
			{
				throw new NotSupportedException("内部エラー: このメソッドは呼ばれないはず");
			}
		}

		//-----------------------------------------------------------

		public class Root : FolderInfo
		{
			private FolderInfo[] m_Subs;

			/// <summary>
			/// The two children are created once here, and every GetSubFolders call returns this
			/// same array.
			/// </summary>
			public Root(Factory f, XPodDb db) : base(f,db)
			{
				m_Subs = new FolderInfo[]{new PlayListFolders(f, db)
										  , new Browse(f, db)
									  };
			}

			public override string Name { get { return "iPod"; } }

			/// <summary>
			/// Builds, for example, "iPod (1,234)  1.5G/20.0G" followed by a fixed suffix. The
			/// parts are the song count, then free space over total disk size, each in
			/// DiskSizeToString units.
			/// </summary>
			public override string Caption
			{
				get
				{
					System.Text.StringBuilder sb = new StringBuilder();
					sb.Append(MakeCaption(this.XPodDb.Songs.Count));
					sb.Append("  ");
					sb.Append(DiskSizeToString(this.XPodDb.GetDiskFreeSpace()));
					sb.Append("/");
					sb.Append(DiskSizeToString(this.XPodDb.GetDiskSize()));
					sb.Append("空き");
					return sb.ToString();
				}
			}

			/// <summary>
			/// Picks the largest binary unit that the size reaches. 1,610,612,736 bytes is at least
			/// 1024^3 and prints "1.5G"; 5,242,880 prints "5.0M". Anything under 1 MiB, including
			/// 0, is printed in K, so 512 gives "0.5K".
			/// </summary>
			private static string DiskSizeToString(long size)
			{
				if(size >= 1024L*1024L*1024L)
				{
					return (size/(1024.0*1024.0*1024.0)).ToString("#,##0.0G");
				}
				else if(size >= 1024L*1024L)
				{
					return (size/(1024.0*1024.0)).ToString("#,##0.0M");
				}
				else
				{
					return (size/1024.0).ToString("#,##0.0K");
				}
			}

			public override SongInfo[] GetSongs()
			{
				return GetSongInfos(this.XPodDb.Songs);
			}

			public override int ImageIndex
			{
				get { return 2; }
			}

			public override int SelectedImageIndex
			{
				get { return 2; }
			}

			public override bool HasSubFolder { get { return true; } }

			public override FolderInfo[] GetSubFolders()
			{
				return this.m_Subs;
			}

			//- - - - - - - - - - - - - - - - - - - - 

			public override bool SongDeletable
			{
				get { return true; }
			}

			public override IProcessing GetSongDeleter(SongInfo[] songInfos)
			{
				return this.GetCompleteSongDeleter(songInfos);
			}

			//- - - - - - - - - - - - - - - - - - - - 

			public override bool Acceptable(DataObjectEx dataObject)
			{
				// Takes only plain file drops. A payload that also carries song data from another
				// folder is rejected, because Root adds files to the library and has no playlist
				// to link songs into.
				if(dataObject == null)
				{
					return false;
				}
				if(dataObject.Filenames == null
						|| dataObject.SongDataItem != null)
				{
					return false;
				}
				return true;
			}

			public override IProcessing GetAccepter(DataObjectEx dataObject)
			{
				string[] filenames = dataObject.Filenames;
				if(filenames != null)
				{
					// The playlist is null, so the files go into the library only.
					return this.GetFileAccepter(null, filenames);
				}
				else
				{
					throw new NotSupportedException("内部エラー: 受け入れできないデータ型です。");
				}
			}
		}

		//-----------------------------------------------------------

		public class PlayListFolders : FolderInfo
		{
			public PlayListFolders(Factory f, XPodDb db) : base(f,db)
			{
			}

			public override string Name { get { return "プレイリスト"; } }

			public override SongInfo[] GetSongs()
			{
				return null;
			}

			public override bool HasSubFolder { get { return true; } }

			public override FolderInfo[] GetSubFolders()
			{
				// Builds new PlayListFolder wrappers on every call, in the database's playlist
				// order, so their positions match the PlayLists indexes.
				FolderInfo[] result = new FolderInfo[this.XPodDb.PlayLists.Count];
				for(int i = 0; i < result.Length; i++)
				{
					result[i] = new PlayListFolder(this.FolderFactory, this.XPodDb, this.XPodDb.PlayLists[i]);
				}
				return result;
			}

			// - - - - - - - - - - - - - -

			public override bool Addable { get { return true; } }

			/// <summary>
			/// Returns the new playlist's index in PlayLists, found by searching by identity rather
			/// than by assuming the list was appended.
			/// </summary>
			public override int Add(string name, out FolderInfo newFolderInfo)
			{
				try
				{
					PlayList pl = this.XPodDb.PlayLists.Add(name);
					newFolderInfo = new PlayListFolder(this.FolderFactory, this.XPodDb, pl);
					for(int i = 0, n = this.XPodDb.PlayLists.Count; i < n; i++)
					{
						if(this.XPodDb.PlayLists[i] == pl)
						{
							return i;
						}
					}
					// Reached only when the new list is not found in PlayLists after Add; the
					// finally block still writes.
					throw new System.ApplicationException("内部エラー: プレイリストが行方不明！");
				}
				finally
				{
					// Runs on success and on failure alike, so any change that reached the
					// database before an exception is also written out.
					if(!this.XPodDb.Saved)
					{
						this.XPodDb.Write();
					}
				}
			}
		}

		//-----------------------------------------------------------

		public class PlayListFolder : FolderInfo
		{
			private PlayList m_PlayList;
			public PlayList PlayList { get { return m_PlayList; } }

			/// <summary>
			/// Wraps one playlist. The list must not be null, because Name, Caption and every edit
			/// read it.
			/// </summary>
			public PlayListFolder(Factory f, XPodDb db, PlayList list) : base(f,db)
			{
				if(list == null)
				{
					throw EF.ArgumentNullException("list");
				}
				this.m_PlayList = list;
			}

			public override string Name { get { return this.PlayList.Name; } }
			public override string Caption { get { return MakeCaption(this.PlayList.Songs.Count); } }

			public override SongInfo[] GetSongs()
			{
				return GetSongInfos(this.PlayList.Songs);
			}

			public override PlayList GetPlayList()
			{
				return this.PlayList;
			}

			// - - - - - - - - - - - - - -

			public override bool Renameable { get { return true; } }

			/// <summary>
			/// Sets the new name, then returns the playlist's index in PlayLists, found by
			/// identity. The write in finally happens even if the name setter throws.
			/// </summary>
			public override int Rename(string newName)
			{
				try
				{
					this.PlayList.Name = newName;
					int n = this.XPodDb.PlayLists.Count;
					for(int i = 0; i < n; i++)
					{
						if(this.XPodDb.PlayLists[i] == this.PlayList)
						{
							return i;
						}
					}
					throw new System.ApplicationException("内部エラー: プレイリストが行方不明！");
				}
				finally
				{
					if(!this.XPodDb.Saved)
					{
						this.XPodDb.Write();
					}
				}
			}

			// - - - - - - - - - - - - - -

			public override bool Deletable { get { return true; } }

			public override void Delete()
			{
				try
				{
					this.XPodDb.PlayLists.Remove(this.PlayList);
				}
				finally
				{
					if(!this.XPodDb.Saved)
					{
						this.XPodDb.Write();
					}
				}
			}

			//- - - - - - - - - - - - - - - - - - - - 

			public override bool SongDeletable
			{
				get { return true; }
			}

			/// <summary>
			/// Deleting songs from a playlist view removes them from the whole library. Removing
			/// them only from this list goes through GetSongUnlinker.
			/// </summary>
			public override IProcessing GetSongDeleter(SongInfo[] songInfos)
			{
				return this.GetCompleteSongDeleter(songInfos);
			}

			//- - - - - - - - - - - - - - - - - - - - 

			public override bool SongUnlinkable
			{
				get { return true; }
			}

			public override IProcessing GetSongUnlinker(SongInfo[] songInfos)
			{
				return new SongUnlinker(this.XPodDb, this.PlayList, songInfos);
			}

			private class SongUnlinker : ProcessingBase
			{
				private XPodDb m_XPodDb;
				private PlayList m_PlayList;
				private SongInfo[] m_SongInfos;

				public SongUnlinker(XPodDb db, PlayList list, SongInfo[] songInfos) : base("プレイリストから曲を削除", songInfos.Length)
				{
					if(db == null)
					{
						throw EF.ArgumentNullException("db");
					}
					if(songInfos == null)
					{
						throw EF.ArgumentNullException("songInfos");
					}
					if(list == null)
					{
						throw EF.ArgumentNullException("list");
					}
					this.m_XPodDb = db;
					this.m_PlayList = list;
					this.m_SongInfos = songInfos;
				}

				public override void DoProcess()
				{
					foreach(SongInfo songInfo in this.m_SongInfos)
					{
						if(!this.StartNext(songInfo.Song.Title))
						{
							break;
						}
						// Each selected item is treated as a playlist reference; an item that is
						// not a SongRef becomes null here.
						SongRef sref = songInfo.Song as SongRef;
						try
						{
							// An exception for one reference is discarded and the next item is
							// processed. Unlike the other processors, this one reports nothing.
							this.m_PlayList.Songs.Remove(sref);
						}
						catch(Exception)
						{
						}
					}
				}
			}

			// - - - - - - - - - - - - - -

			public override bool Acceptable(DataObjectEx dataObject)
			{
				// Song data wins over file names. A song drag is accepted from any folder whose
				// GetPlayList is not this playlist; folders without a playlist return null and so
				// pass. A drag from this same list is refused. File names count only when no song
				// data is present.
				if(dataObject == null)
				{
					return false;
				}
				string[] filenames = dataObject.Filenames;
				SongDataItem songDataItem = dataObject.SongDataItem;

				if(songDataItem == null)
				{
					if(filenames != null)
					{
						return true;
					}
				}
				else
				{
					if(songDataItem.FolderInfo.GetPlayList() == this.PlayList)
					{
						return false;
					}
					return true;
				}
				return false;
			}

			public override IProcessing GetAccepter(DataObjectEx dataObject)
			{
				// Checks song data first, in the same order as Acceptable, so a payload that
				// carries both is handled as a song drag.
				SongDataItem songDataItem = dataObject.SongDataItem;
				if(songDataItem != null)
				{
					return new SongAccepter(this.XPodDb, songDataItem.SongInfos, this.PlayList);
				}

				string[] filenames = dataObject.Filenames;
				if(filenames != null)
				{
					return GetFileAccepter(this.PlayList, filenames);
				}

				throw new NotSupportedException("内部エラー: 受け入れできないデータ型です。");
			}

			/// <summary>
			/// Adds a new reference for each dragged song to the playlist. It does no duplicate
			/// check and no database write of its own.
			/// </summary>
			private class SongAccepter : ProcessingBase
			{
				private XPodDb m_XPodDb;
				private SongInfo[] m_SongInfos;
				private PlayList m_PlayList;

				public SongAccepter(XPodDb db, SongInfo[] songInfos, PlayList list) : base("曲の追加", songInfos.Length)
				{
					if(db == null)
					{
						throw EF.ArgumentNullException("db");
					}
					if(songInfos == null)
					{
						throw EF.ArgumentNullException("songInfos");
					}

					this.m_XPodDb = db;
					this.m_SongInfos = songInfos;
					this.m_PlayList = list;
				}

				public override void DoProcess()
				{
					foreach(SongInfo songInfo in this.m_SongInfos)
					{
						if(!this.StartNext(songInfo.Song.Title))
						{
							break;
						}
						this.m_PlayList.Songs.Add(songInfo.Song.CreateReference());
					}
				}
			}

			//- - - - - - - - - - - - - - - - - - - - 

			public override bool SongReorderable { get { return true; } }

			/// <summary>
			/// toIndex is a position in the list before the move. The song at that position is
			/// remembered, the moved songs are removed, and that song's new position becomes the
			/// insert point. If toIndex is past the end, or the target was itself moved, the songs
			/// go to the end. Example: A B C D E, toIndex 3, moving A and B. The target is D, the
			/// list becomes C D E, and D is at 1, so the result is C A B D E.
			/// </summary>
			public override void ReorderSongs(int toIndex, SongInfo[] fromSongInfos)
			{
				try
				{
					PlayList plist = this.GetPlayList();
					ISongs songs = plist.Songs;

					ISong toSong = null;
					if(toIndex < plist.Songs.Count)
					{
						toSong = songs[toIndex];
					}

					foreach(SongInfo song in fromSongInfos)
					{
						songs.Remove(song.Song);
					}

					int ins = -1;
					if(toSong != null)
					{
						int i = 0;
						foreach(ISong song in plist.Songs)
						{
							if(song == toSong)
							{
								ins = i;
								break;
							}
							i++;
						}
					}
					if(ins < 0)
					{
						ins = plist.Songs.Count;
					}
					foreach(SongInfo song in fromSongInfos)
					{
						// Items that are already SongRefs are reinserted as the same object;
						// anything else gets a new reference. ins++ keeps the moved songs in their
						// selected order.
						SongRef sref = song.Song as SongRef;
						if(sref == null)
						{
							sref = song.Song.CreateReference();
						}
						plist.Songs.Insert(ins++, sref);
					}
				}
				finally
				{
					// As with Add and Rename, the database is written even if the move failed
					// partway.
					if(!this.XPodDb.Saved)
					{
						this.XPodDb.Write();
					}
				}
			}
		}

		//-----------------------------------------------------------

		public class Browse : FolderInfo
		{
			private FolderInfo[] m_Subs;

			public Browse(Factory f, XPodDb db) : base(f,db)
			{
				// Three fixed browse roots with no filter, one each for genres, artists and
				// albums. They are built once and reused.
				m_Subs = new FolderInfo[]{new Genres(f, db, "ジャンル")
										   , new Artists(f, db, "アーティスト", null)
										   , new Albums(f, db, "アルバム", null, null)
									   };
			}

			public override string Name { get { return "ブラウズ"; } }

			public override bool HasSubFolder { get { return true; } }

			public override FolderInfo[] GetSubFolders()
			{
				return this.m_Subs;
			}

			//- - - - - - - - - - - - - - - - - - - - 

			public override bool SongDeletable
			{
				get { return true; }
			}

			public override IProcessing GetSongDeleter(SongInfo[] songInfos)
			{
				return this.GetCompleteSongDeleter(songInfos);
			}
		}

		//-----------------------------------------------------------

		public abstract class FilterFolder : FolderInfo
		{
			private string m_Caption = null;
			/// <summary>
			/// A null filter means that field is not checked. A non-null filter, even an empty one,
			/// must match, so "" matches songs whose field is empty.
			/// </summary>
			private string m_FilterGenre = null;
			private string m_FilterArtist = null;
			private string m_FilterAlbum = null;

			public override string Name { get { return m_Caption; } }

			public string FilterGenre { get { return m_FilterGenre; } }

			public string FilterArtist { get { return m_FilterArtist; } }

			public string FilterAlbum { get { return m_FilterAlbum; } }

			//- - - - - - - - - - - - - - - - - - - - 

			public FilterFolder(Factory f, XPodDb db, string caption, string genre, string artist, string album) : base(f, db)
			{
				// caption must not be null. An empty caption, such as a blank genre value, is
				// shown with a fixed placeholder name, while the filter itself stays empty.
				m_Caption = caption.Length > 0 ? caption : "なし";
				m_FilterGenre = genre;
				m_FilterArtist = artist;
				m_FilterAlbum = album;
			}

			public override bool SongDeletable
			{
				get { return true; }
			}

			public override IProcessing GetSongDeleter(SongInfo[] songInfos)
			{
				return GetCompleteSongDeleter(songInfos);
			}

			//- - - - - - - - - - - - - - - - - - - - 

			protected SongInfo[] GetFilteredSongs()
			{
				// With no filter at all, the whole library is returned through GetSongInfos.
				if(FilterGenre == null
						&& FilterArtist == null
						&& FilterAlbum == null)
				{
					return GetSongInfos(this.XPodDb.Songs);
				}

				ArrayList ary = new ArrayList();
				// INI.Instance.BrowserIgnoreCase sets the case sensitivity of every comparison
				// below, and is read once per call.
				bool ignoreCase = INI.Instance.BrowserIgnoreCase;
				int i = 0;
				foreach(ISong song in this.XPodDb.Songs)
				{
					if(FilterGenre == null
							|| String.Compare(song.Genre, FilterGenre, ignoreCase) == 0)
					{
						if(FilterArtist == null
								|| String.Compare(song.Artist, FilterArtist, ignoreCase) == 0)
						{
							if(FilterAlbum == null
									|| String.Compare(song.Album, FilterAlbum, ignoreCase) == 0)
							{
								// i counts only matching songs, so SongInfo indexes run 0, 1, 2...
								// over the filtered result, not over the library.
								ary.Add(new SongInfo(this.XPodDb, song, i++));
							}
						}
					}
				}

				return (SongInfo[])ary.ToArray(typeof(SongInfo));
			}

			//- - - - - - - - - - - - - - - - - - - - 

			protected delegate string PropertyPicker(ISong song);

			/// <summary>
			/// Collects the distinct values the picker returns for this folder's filtered songs,
			/// sorted. Hashtable keys remove duplicates, and when BrowserIgnoreCase is set the
			/// table is case-insensitive, so "Rock" and "rock" become one entry.
			/// </summary>
			protected string[] GetProperties(PropertyPicker pp)
			{
				bool ignoreCase = INI.Instance.BrowserIgnoreCase;

				Hashtable table;
				if(!INI.Instance.BrowserIgnoreCase)
				{
					table = new Hashtable();
				}
				else
				{
					table = CollectionsUtil.CreateCaseInsensitiveHashtable();
				}


				foreach(SongInfo song in GetFilteredSongs())
				{
					string val = pp(song.Song);
					table[val] = val;
				}
				ICollection col = table.Keys;

				string[] result = new string[col.Count];
				{
					int i = 0;
					foreach(string s in col)
					{
						result[i++] = s;
					}
					// Array.Sort uses the default string comparison, whatever the
					// BrowserIgnoreCase setting.
					Array.Sort(result);
					return result;
				}
			}

			protected static string GenrePicker(ISong song)
			{
				return song.Genre;
			}

			protected static string ArtistPicker(ISong song)
			{
				return song.Artist;
			}

			protected static string AlbumPicker(ISong song)
			{
				return song.Album;
			}
		}

		//-----------------------------------------------------------

		public class Genres : FilterFolder
		{
			public Genres(Factory f, XPodDb db, string caption) : base(f, db, caption, null, null, null)
			{
			}

			public override bool HasSubFolder { get { return true; } }

			public override FolderInfo[] GetSubFolders()
			{
				// Children are rebuilt from the current library on each call. First comes an entry
				// with no genre filter, then one Artists folder per distinct genre, whose caption
				// is also its filter value.
				string[] genres = GetProperties(new PropertyPicker(GenrePicker));
				FolderInfo[] result = new FolderInfo[genres.Length + 1];

				result[0] = new Artists(this.FolderFactory, this.XPodDb, "全て", null);

				for(int i = 0; i < genres.Length; i++)
				{
					result[i+1] = new Artists(this.FolderFactory, this.XPodDb, genres[i], genres[i]);
				}
				return result;
			}

		}

		//-----------------------------------------------------------

		public class Artists : FilterFolder
		{
			public Artists(Factory f, XPodDb db, string caption, string genre) : base(f, db, caption, genre, null, null)
			{
			}

			public override bool HasSubFolder { get { return true; } }

			public override FolderInfo[] GetSubFolders()
			{
				// Each child keeps this folder's genre filter and adds one artist. The first child
				// adds none, so it covers every artist within the genre.
				string[] artists = GetProperties(new PropertyPicker(ArtistPicker));
				FolderInfo[] result = new FolderInfo[artists.Length + 1];

				result[0] = new Albums(this.FolderFactory, this.XPodDb, "全て", this.FilterGenre, null);

				for(int i = 0; i < artists.Length; i++)
				{
					result[i+1] = new Albums(this.FolderFactory, this.XPodDb, artists[i], this.FilterGenre, artists[i]);
				}
				return result;
			}

		}

		//-----------------------------------------------------------

		public class Albums : FilterFolder
		{
			public Albums(Factory f, XPodDb db, string caption, string genre, string artist) : base(f, db, caption, genre, artist, null)
			{
			}

			public override bool HasSubFolder { get { return true; } }

			public override FolderInfo[] GetSubFolders()
			{
				// Same shape one level down: the first Album keeps only the genre and artist
				// filters, and each of the rest adds one album.
				string[] albums = GetProperties(new PropertyPicker(AlbumPicker));
				FolderInfo[] result = new FolderInfo[albums.Length + 1];

				result[0] = new Album(this.FolderFactory, this.XPodDb, "全て", this.FilterGenre, this.FilterArtist, null);

				for(int i = 0; i < albums.Length; i++)
				{
					result[i+1] = new Album(this.FolderFactory, this.XPodDb, albums[i], this.FilterGenre, this.FilterArtist, albums[i]);
				}
				return result;
			}
		}

		//-----------------------------------------------------------

		public class Album : FilterFolder
		{
			public Album(Factory f, XPodDb db, string caption, string genre, string artist, string album) : base(f,db,caption,genre,artist,album)
			{
			}

			public override bool HasSubFolder { get { return false; } }

			/// <summary>
			/// Leaf of the browse tree: its songs are the library songs that match all three
			/// filters.
			/// </summary>
			public override SongInfo[] GetSongs()
			{
				return GetFilteredSongs();
			}
		}
	}
}
