/*
 * Abstract base that holds the database each derived item belongs to; the constructor rejects
 * null.
 */
using System;

using XPod.Core;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// ItemInfo
	/// </summary>
	public abstract class ItemInfo
	{
		private XPodDb m_XPodDb;

		public XPodDb XPodDb
		{
			get
			{
				return m_XPodDb;
			}
		}

		protected ItemInfo( XPodDb db )
		{
			if( db == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "db" );
			}
			m_XPodDb = db;
		}
	}
}
