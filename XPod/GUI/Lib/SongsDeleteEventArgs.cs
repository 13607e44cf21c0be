/*
 * Cancelable event argument carrying a folder and an array of songs, both stored as given with no
 * null checks. A handler can set the inherited Cancel flag.
 */
using System.ComponentModel;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// SongsDeleteEventArgs
	/// </summary>
	public class SongsDeleteEventArgs : CancelEventArgs
	{
		public SongsDeleteEventArgs( FolderInfo folderInfo, SongInfo[] songInfos )
		{
			m_FolderInfo = folderInfo;
			m_SongInfos = songInfos;
		}

		private FolderInfo m_FolderInfo;

		public FolderInfo FolderInfo
		{
			get
			{
				return m_FolderInfo;
			}
		}
		
		private SongInfo[] m_SongInfos;

		public SongInfo[] SongInfos
		{
			get
			{
				return m_SongInfos;
			}
		}
	}
}
