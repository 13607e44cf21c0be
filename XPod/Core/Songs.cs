/*
 * Keeps the ordered list of Song objects that belong to one XPodDb, and two case-insensitive
 * lookup tables that index them by device path. Inserting a song fills both tables. Removing a
 * song deletes its file through the database, strips it from every playlist and drops its lookup
 * entries. Inserts, sets and removes all mark the database as unsaved. AddNewSong is the entry
 * point for local files: it reuses a song that is already known and whose device file still
 * exists, and otherwise copies the file to the device and adds a new Song.
 */
namespace XPod.Core
{
	using System;
	using System.IO;
	using System.Collections;
	
	/// <summary>
	/// Songs の概要の説明です。
	/// </summary>
	public class Songs : XPod.Core.SongsBase, ISongs, IXPodDbItem
	{
		/// <summary>
		/// Set once by the constructor; OnValidate compares each incoming song's MasterDatabase
		/// against it by reference.
		/// </summary>
		private XPodDb m_MasterDatabase = null;
		public XPodDb MasterDatabase
		{
			get{ return m_MasterDatabase;}
		}

		/// <summary>
		/// Both tables are filled in OnInsertComplete and cleaned in RemoveSongFromXPod; if two
		/// songs share a key, ignoring case, the later insert overwrites the earlier entry.
		/// </summary>
		private IDictionary m_FullPathToSong = 
			System.Collections.Specialized.CollectionsUtil.CreateCaseInsensitiveHashtable();
		private IDictionary m_IPodFilenameToSong = 
			System.Collections.Specialized.CollectionsUtil.CreateCaseInsensitiveHashtable();

		
		internal Songs(XPodDb db)
		{
			if( null == db)
			{
				throw Britero.Lib.EF.ArgumentNullException("db");
			}

			m_MasterDatabase = db;
		}
		

		// 型を特定するためにオーバーライド
		protected override void OnValidate(object value)
		{
			base.OnValidate(value);

			// A null value also fails here, because the as-cast yields null, so every public Add,
			// Insert and Remove path rejects null even without its own check.
			Song _obj = value as Song;
			if(null == _obj)
			{
				throw Britero.Lib.EF.ArgumentException("value", value,
					"Song 型以外はコレクションに追加できません。");
			}

			// Songs are accepted only when they point to this same XPodDb instance; an equal but
			// separate database is refused.
			if(! Object.ReferenceEquals(_obj.MasterDatabase, MasterDatabase) )
			{
				throw Britero.Lib.EF.ArgumentException("value", value,
					"異なるデータベースの要素は追加できません。");
			}
		}


		protected override void OnClear()
		{
			// 登録されているすべての Song を削除するのはちょっと。
			// Clear は無効にしておきます。
			// SongRef が有らゆる場所から参照されていると存在してしまい
			// ここを使用すると、Referent=null の SongRef が生成されます。
			// 今のアルゴリズムからはここが呼ばれるはずはありませんが、
			// 他の用途に使用される場合の注意書きです。 (2002-05-18)
			throw new System.NotSupportedException("今の実装では呼ばれないはず");
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
		}
		
		protected override void OnInsert(int index, object value)
		{
			base.OnInsert(index, value);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);

			// Both keys must already be set before the song is added, or the entries are stored
			// under whatever the properties return at that point.
			Song _s = (Song)value;
			m_FullPathToSong[ _s.IPodFilenameFullPath] = _s;
			m_IPodFilenameToSong[ _s.IPodFilename] = value;

			MasterDatabase.Saved = false;
		}


		protected override void OnSet(int index, object oldValue, object newValue)
		{
			base.OnSet(index, oldValue, newValue);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			base.OnSetComplete(index, oldValue, newValue);
			MasterDatabase.Saved = false;
		}

		protected override void OnRemove(int index, object value)
		{
			// Runs before CollectionBase takes the item out of the list, so an exception here
			// aborts the removal and the song stays in the collection.
			base.OnRemove(index, value);
			Song song = (Song) value;

			try
			{
				RemoveSongFromXPod( song );
			}
			catch(Exception ex)
			{
				// The song title is put in the message so the caller can tell which entry failed.
				throw new XPodFileCannotRemoveException("'" + song.Title + "' を削除できませんでした。" + ex.Message, ex);
			}
		}
		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);

			MasterDatabase.Saved = false;
		}
		
		/// <summary>
		/// XPod の楽曲ディレクトリから、与えられた曲を削除します。
		/// また、削除した曲はプレイリストからも同時に削除されます。
		/// </summary>
		/// <param name="song">削除する曲</param>
		private void RemoveSongFromXPod(Song song)
		{
			// The file is deleted first; if this throws, the playlists and lookup tables are left
			// unchanged.
			MasterDatabase.RemoveSongFile(song);
			
			// プレイリスト（の Song）からは、その存在は消えて欲しい。
			// リストはそのまま残しておいて、個々の曲だけは残さないようにする
			foreach(PlayList playList in this.MasterDatabase.PlayLists)
			{
				SongRefs songRefs = playList.Songs;
				int index = 0;
				// The index advances only when nothing was removed, so adjacent matches are not
				// skipped: for refs [A, s, s, B], index 1 removes s twice and then moves on to B.
				while(index < songRefs.Count)
				{
					if(Object.ReferenceEquals( songRefs[index].Referent, song))
					{
						songRefs.RemoveAt(index);
					}
					else
					{
						++index;
					}
				}
			}
			
			m_FullPathToSong.Remove(song.IPodFilenameFullPath);
			m_IPodFilenameToSong.Remove(song.IPodFilename);

			MasterDatabase.Saved = false;
		}

		// ---------------------------------------------------
		//	ISongs メンバ
		// ---------------------------------------------------
		bool ISongs.Contains(ISong song)
		{
			return List.Contains(song);
		}

		int ISongs.IndexOf(ISong song)
		{
			return List.IndexOf(song);
		}

		/// <summary>
		/// An ISong that is not a Song, or that belongs to another database, still gets through
		/// this check but is then rejected by OnValidate.
		/// </summary>
		int ISongs.Add(ISong value)
		{
			if(null == value)
			{
				throw Britero.Lib.EF.ArgumentNullException("value");
			}
			return List.Add(value);
		}

		void ISongs.Remove(ISong value)
		{
			if(null == value)
			{
				throw Britero.Lib.EF.ArgumentNullException("value");
			}
			List.Remove(value);
		}

		void ISongs.Insert(int index, ISong value)
		{
			if(null == value)
			{
				throw Britero.Lib.EF.ArgumentNullException("value");
			}
			List.Insert(index, value);
		}

		ISong ISongs.this[int index]
		{
			get{ return this[index];}
		}

		public bool Contains(Song song)
		{
			return List.Contains(song);
		}

		public int IndexOf(Song song)
		{
			return List.IndexOf(song);
		}
		
		public int Add(Song value)
		{
			return List.Add(value);
		}

		public void Remove(Song value)
		{
			List.Remove(value);
		}

		public void Insert(int index, Song value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Read-only; it hides the base indexer so callers get Song without casting.
		/// </summary>
		public new Song this[int index]
		{
			get{ return (Song)base.List[ index];}
		}

		internal Song GetSongFromFullPathFilename(string filename)
		{
			// The Hashtable returns null when no entry matches, which callers treat as not found.
			return (Song) m_FullPathToSong[ filename];
		}


		internal Song GetSongFromIPodFilename(string filename)
		{
			return (Song) m_IPodFilenameToSong[ filename];
		}

		/// <summary>
		/// コレクションに曲を追加します。指定した曲の MP3 ファイルが XPod 内に
		/// コピーされ、IPodFilename プロパティ、IPodFilenameFullPath プロパティが利用できます。
		/// </summary>
		/// <param name="filename">追加する曲</param>
		/// <exception cref="XPodInvalidOperationException">曲の追加に失敗した場合</exception>
		/// <returns>追加された曲</returns>
		public Song AddNewSong(string filename)
		{
			if(null == filename)
			{
				throw Britero.Lib.EF.ArgumentNullException("filename");
			}
			
			try
			{
				if(! File.Exists(filename))
				{
					throw new FileNotFoundException(string.Format(
						"ファイル '{0}' は存在しません。", filename));
				}

				// The path is normalized with GetFullPath before the lookup, so relative and
				// absolute spellings of the same file hit the same entry.
				Song song = GetSongFromFullPathFilename(
					Path.GetFullPath(filename));
				if(null != song)
				{
					// A known song whose device file has gone missing falls through, and the file
					// is copied again as a new Song.
					if(File.Exists(song.IPodFilenameFullPath))
					{
						return song;
					}
				}
				// （項目 IPodFilename に）まだ入力していない Song を作成する。
				song = new Song(MasterDatabase);
				// The new Song is filled from the local file's tags so that the finder can compare
				// its Mp3Info with the songs already listed.
				song.RescanTags(true, filename);

				SongFinder finder = MasterDatabase.GetSongFinder();
				Song foundSong = finder.Find(this, song.Mp3Info);
				if( foundSong != null )
				{
					// すでに同じような曲が登録されている場合、
					// そのファイルが実際に存在するかを確認する
					if(File.Exists(foundSong.IPodFilenameFullPath))
					{
						// The freshly scanned song is discarded, and the existing entry is
						// returned instead of a duplicate.
						return foundSong;
					}
				}
				
				// 曲追加処理
				string relativeFilename = MasterDatabase.CopyMusicFileFromLocal(filename);
				// The device filename must be set before Add, because OnInsertComplete keys the
				// lookup tables on it.
				song.SetIPodFilename(relativeFilename);
				song.SetFileDate(new FileInfo(song.IPodFilenameFullPath).LastWriteTime);

				Add(song);
				return song;
			}
			catch(XPodInvalidOperationException)
			{
				// Rethrown unchanged so it is not wrapped twice; every other exception is wrapped
				// with the filename.
				throw;
			}
			catch(Exception ex)
			{
				throw new
					XPodInvalidOperationException(string.Format(
					"ファイル '{0}' を追加できません。{1}", filename, ex.Message), ex);
			}
		}
	}
}
