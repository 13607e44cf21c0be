/*
 * Wraps a non-null song with its database and a settable position index, and maps the song's file
 * state to image indices.
 */
using System;

using XPod.Core;
using XPod.GUI;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// SongInfo など
	/// </summary>
	public class SongInfo : ItemInfo
	{
		private ISong m_Song;

		public virtual ISong Song
		{
			get
			{
				return m_Song;
			}
		}

		public virtual int ImageIndex
		{
			get
			{
				// OK maps to image 3, FileNotFound to 4, and every other state to 5; the selected
				// image uses the same index.
				switch( Song.FileState )
				{
					case SongFileState.OK:
						return 3;

					case SongFileState.FileNotFound:
						return 4;

					default:
						return 5;
				}
			}
		}

		public virtual int SelectedImageIndex
		{
			get
			{
				return ImageIndex;
			}
		}

		private int m_Index;

		public int Index
		{
			get
			{
				return m_Index;
			}
		}
		
		public void SetIndex( int value )
		{
			m_Index = value;
		}
		
		public SongInfo( XPodDb db, ISong song, int index ) : base( db )
		{
			if( song == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "song" );
			}
			
			m_Song = song;
			m_Index = index;
		}
	}
}
