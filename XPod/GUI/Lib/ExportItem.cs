/*
 * Pairs a song to export with an optional playlist. The constructor rejects a null song but
 * accepts a null playlist.
 */
using System;

using XPod.Core;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// ExportItem
	/// </summary>
	public class ExportItem
	{
		private ISong m_Song;

		public ISong Song
		{
			get
			{
				return m_Song;
			}
		}
		
		private PlayList m_PlayList = null;
		
		public PlayList PlayList
		{
			get
			{
				return m_PlayList;
			}
		}
		
		public ExportItem( ISong song, PlayList playList )
		{
			if( song == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "song" );
			}

			m_Song = song;
			m_PlayList = playList;
		}
	}
}
