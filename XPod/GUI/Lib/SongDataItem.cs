/*
 * Holds a FolderInfo together with an array of SongInfo, and rejects null for either one; the
 * array reference is stored as given. DATA_FORMAT_TYPE_NAME supplies a format name string.
 */
using System;

using Britero.Lib;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// SongDataItem の概要の説明です。
	/// </summary>
	public class SongDataItem
	{
		public static readonly string DATA_FORMAT_TYPE_NAME = "XPOD_SONGDATAITEM";

		private FolderInfo m_FolderInfo;
		private SongInfo[] m_SongInfos;

		public FolderInfo FolderInfo{ get{return m_FolderInfo;} }
		public SongInfo[] SongInfos{ get{return m_SongInfos;} }

		public SongDataItem(FolderInfo folderInfo, SongInfo[] songInfos){
			if (folderInfo == null)
			{
				throw EF.ArgumentNullException("folderInfo");
			}

			if (songInfos == null)
			{
				throw EF.ArgumentNullException("songInfos");
			}

			m_FolderInfo  = folderInfo;
			m_SongInfos = songInfos;
		}
	}
}
