/*
 * Event argument carrying a folder; the constructor rejects null, so FolderInfo always returns a
 * value.
 */
using System;

using XPod.GUI;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// SimplePlayListEventArgs
	/// </summary>
	public class SimplePlayListEventArgs : EventArgs
	{
		private FolderInfo m_FolderInfo;

		public FolderInfo FolderInfo
		{
			get
			{
				return m_FolderInfo;
			}
		}

		public SimplePlayListEventArgs( FolderInfo fi )
		{
			if( fi == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "fi" );
			}

			m_FolderInfo = fi;
		}
	}
}
