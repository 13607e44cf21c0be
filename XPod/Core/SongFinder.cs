/*
 * Matches a scanned MP3 against songs already in the database by chaining one checker for each
 * selected option. Get wraps each chosen checker around the chain built so far, so the checker
 * created last runs first: Title, then Composer, TrackNumber, Album, Artist, FileSize, and finally
 * MpegData, which reads both files. ImplBase.Check stops at the first link that fails, and Find
 * returns the first song, in collection order, that passes the whole chain. With no option set,
 * Get returns a bare SongFinder whose Find returns null and whose Check returns false.
 */
using System;
using System.IO;
using Britero.Lib;
using Britero.Lib.Mp3.Info;

namespace XPod.Core
{
	/// <summary>
	/// 条件に合う曲を検索するクラスです。
	/// </summary>
	public class SongFinder
	{
		/// <summary>
		/// 条件を連結するのに使用する enum です。
		/// </summary>
		[Flags]
		public enum FindOptions
		{
			/// <summary>
			/// 何も検査しません。
			/// </summary>
			None			= 0x00,
			/// <summary>
			/// アーティスト名を比較対象に加えます。
			/// </summary>
			Artist			= 0x01,
			/// <summary>
			/// アルバムが等しければ成功とします。
			/// </summary>
			Album			= 0x02,
			/// <summary>
			/// トラック番号
			/// </summary>
			TrackNumber		= 0x04,
			/// <summary>
			/// 作曲者
			/// </summary>
			Composer		= 0x08,
			/// <summary>
			/// ファイルサイズ
			/// </summary>
			FileSize		= 0x10,
			/// <summary>
			/// タイトル
			/// </summary>
			Title			= 0x20,
			/// <summary>
			/// CRC を比較します。 
			/// 前提条件が別に必要です。
			/// </summary>
			MpegData	= 0x40,
			/// <summary>
			/// 既定値: タグの索引項目 (タイトル、アーティスト、アルバム、トラック番号、作曲者) を比較します。
			/// </summary>
			ByIndex		= Title | Artist | Album | TrackNumber | Composer,
		}

		/// <summary>
		/// 条件なしの SongFinder を作成します。
		/// </summary>
		protected SongFinder()
		{
		}

		/// <summary>
		/// songs の中から mp3info に一致する曲を探します。
		/// </summary>
		/// <returns>見つかった曲。なければ null</returns>
		public virtual Song Find(Songs songs, IMp3Info mp3info)
		{
			return null;
		}

		/// <summary>
		/// song が mp3info に一致するかを調べます。
		/// </summary>
		public virtual bool Check(Song song, IMp3Info mp3info)
		{
			return false;
		}

		/// <summary>
		/// SongFinder クラスのインスタンスを得ます。
		/// </summary>
		/// <param name="options">条件の連結方法</param>
		/// <returns>SongFinder クラスのインスタンス</returns>
		public static SongFinder Get(FindOptions options)
		{
			// Starts empty; each matching flag wraps the chain so far as its sub, so Artist|Title
			// yields a Title checker whose sub is an Artist checker.
			SongFinder finder = null;
			if ( (options & FindOptions.MpegData) != 0)
				finder = new MpegData(finder);
			if ( (options & FindOptions.FileSize) != 0)
				finder = new FileSize(finder);
			if ( (options & FindOptions.Artist) != 0)
				finder = new Artist(finder);
			if ( (options & FindOptions.Album) != 0)
				finder = new Album(finder);
			if ( (options & FindOptions.TrackNumber) != 0)
				finder = new TrackNumber(finder);
			if ( (options & FindOptions.Composer) != 0)
				finder = new Composer(finder);
			if ( (options & FindOptions.Title) != 0)
				finder = new Title(finder);
			if (finder == null)
				return new SongFinder();
			return finder;
		}


		private abstract class ImplBase 
			: SongFinder
		{
			private SongFinder m_Sub;
			
			public ImplBase(SongFinder sub)
			{
				this.m_Sub = sub;
			}

			/// <summary>
			/// A null collection throws; mp3info is passed unchanged to each check.
			/// </summary>
			public override Song Find(Songs songs, IMp3Info mp3info)
			{
				if (songs == null)
					throw EF.ArgumentNullException("songs");
				foreach(Song song in songs)
				{
					if (Check(song, mp3info))
						return song;
				}
				return null;
			}

			/// <summary>
			/// Runs this link's own test first and consults the sub chain only when that test
			/// passes.
			/// </summary>
			public override bool Check(Song song, IMp3Info mp3info)
			{
				if (! InnerCheck(song, mp3info))
					return false;
				if (m_Sub != null) 
					return m_Sub.Check(song, mp3info);
				else
					return true;
			}

			protected abstract bool InnerCheck(Song song, IMp3Info mp3info);
		}

		/// <summary>
		/// Artist 比較を行うクラス
		/// </summary>
		private class Artist 
			: ImplBase
		{
			public Artist(SongFinder sub) : base(sub) {}

			protected override bool InnerCheck(Song song, IMp3Info mp3info)
			{
				// String == is ordinal and case-sensitive, so 'Abba' and 'ABBA' do not match;
				// Album, Composer and Title compare the same way.
				return song.Artist == mp3info.Id3Artist;
			}
		}

		/// <summary>
		/// Album 比較を行うクラス
		/// </summary>
		private class Album 
			: ImplBase
		{
			public Album(SongFinder sub) : base(sub) {}

			protected override bool InnerCheck(Song song, IMp3Info mp3info)
			{
				return song.Album == mp3info.Id3Album;
			}
		}

		/// <summary>
		/// TrackNumber 比較を行うクラス
		/// </summary>
		private class TrackNumber 
			: ImplBase
		{
			public TrackNumber(SongFinder sub) : base(sub) {}

			protected override bool InnerCheck(Song song, IMp3Info mp3info)
			{
				return song.TrackNumber == mp3info.Id3TrackNumber;
			}
		}

		/// <summary>
		/// Composer 比較を行うクラス
		/// </summary>
		private class Composer 
			: ImplBase
		{
			public Composer(SongFinder sub) : base(sub) {}

			protected override bool InnerCheck(Song song, IMp3Info mp3info)
			{
				return song.Composer == mp3info.Id3Composer;
			}
		}

		/// <summary>
		/// FileSize 比較を行うクラス
		/// </summary>
		private class FileSize 
			: ImplBase
		{
			public FileSize(SongFinder sub) : base(sub) {}

			protected override bool InnerCheck(Song song, IMp3Info mp3info)
			{
				// Uses the current length of the device file rather than the stored FileSize; a
				// missing file never matches.
				FileInfo finfo = new FileInfo(song.IPodFilenameFullPath);
				return finfo.Exists  &&  mp3info.FileSize == finfo.Length;
			}
		}

		/// <summary>
		/// Title 比較を行うクラス
		/// </summary>
		private class Title 
			: ImplBase
		{
			public Title(SongFinder sub) : base(sub) {}

			protected override bool InnerCheck(Song song, IMp3Info mp3info)
			{
				// song.Title returns the file-name fallback when the stored title is empty, so an
				// MP3 with an empty title tag does not match such a song unless its file name is
				// also empty.
				return mp3info.Id3Title == song.Title;
			}
		}


		/// <summary>
		/// ファイル中の MPEG データの比較を行うクラス
		/// </summary>
		private class MpegData
			: ImplBase
		{
			public MpegData(SongFinder sub) : base(sub) {}

			protected override bool InnerCheck(Song song, IMp3Info mp3info)
			{
				if (! System.IO.File.Exists(song.IPodFilenameFullPath))
					return false;

				// An unknown checksum triggers a forced rescan, which also rewrites the song's
				// tags and clears Saved. A failed rescan counts as no match.
				if (song.MpegDataCRC32 < 0)
				{
					try
					{
						song.RescanTags(true);
					}
					catch (Exception)
					{
						return false;
					}
				}
				// Only the low 32 bits of each checksum are compared.
				uint songcrc32 = (uint)(song.MpegDataCRC32 & 0xFFFFFFFF);

				uint filecrc32 = (uint)(mp3info.MpegDataCRC32 & 0xFFFFFFFF);

				if (songcrc32 != filecrc32)
					return false;

				// A second forced rescan runs only if the size or offset is still unknown after
				// the checksum step.
				if (song.MpegDataSize < 0  ||  song.MpegFramesFileOffset < 0)
				{
					try
					{
						song.RescanTags(true);
					}
					catch (Exception)
					{
						return false;
					}
				}

				int leftdatasize = song.MpegDataSize;

				int datasize = mp3info.GetMpegDataSize();
				if (leftdatasize != datasize)
					return false;

				// Compares the MPEG data in chunks of at most 4096 bytes, each file starting at
				// its own frame offset. 10000 bytes take reads of 4096, 4096 and 1808.
				const int buflen = 4096;
				byte[] buf0 = new byte[buflen];
				byte[] buf1 = new byte[buflen];
				Stream songstream = null;
				Stream fileinfostream = null;
				try
				{
					songstream = new FileStream(song.IPodFilenameFullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
					fileinfostream = new FileStream(mp3info.Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
					songstream.Seek(song.MpegFramesFileOffset, SeekOrigin.Begin);
					fileinfostream.Seek(mp3info.MpegFramesFileOffset, SeekOrigin.Begin);
					while(leftdatasize > 0)
					{
						int reallen = songstream.Read(buf0, 0, leftdatasize<buflen?leftdatasize:buflen);
						// A song file shorter than its MPEG data differs from the file.
						if (reallen == 0)
							return false;
						// The file is read in step with the song, and a short read is a mismatch.
						if (fileinfostream.Read(buf1, 0, reallen) != reallen)
							return false;
						leftdatasize -= reallen;
						for (int i=0; i<reallen; ++i)
							if (buf0[i] != buf1[i])
								return false;
					}
				}
				catch (Exception)
				{
					// Any I/O error counts as a mismatch; finally closes whichever streams were
					// opened.
					return false;
				}
				finally
				{
					if (songstream != null)
						songstream.Close();
					if (fileinfostream != null)
						fileinfostream.Close();
				}
				return true;
			}
		}
	}
}
