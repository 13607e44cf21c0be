using System.Windows.Forms;
using System.Diagnostics;

using XPod.Core;
using XPod.GUI;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// DataObjectEx データクラス
	/// </summary>
	public class DataObjectEx
	{
		/// <summary>
		/// 転送データオーナー識別子のフォーマット名
		/// </summary>
		private static readonly string OWNER_ID_FORMAT_NAME = "XPOD_OWNERID";

		/// <summary>
		/// 添付情報のフォーマット名
		/// </summary>
		private static readonly string ANYOBJECT_FORMAT_NAME = "XPOD_ANY_OBJECT";
		
		/// <summary>
		/// ファイル配列を返す
		/// </summary>
		private string[] m_Filenames = null;

		/// <summary>
		/// ファイル配列を返す
		/// </summary>
		public string[] Filenames
		{
			get
			{
				return m_Filenames;
			}
		}

		/// <summary>
		/// ファイル配列を設定する
		/// </summary>
		/// <param name="value"></param>
		public void SetFilenames( string[] value )
		{
			m_Filenames = value;
		}
		
		/// <summary>
		/// 楽曲情報を返す
		/// </summary>
		private SongDataItem m_SongDataItem = null;

		/// <summary>
		/// 楽曲情報を返す
		/// </summary>
		public SongDataItem SongDataItem
		{
			get
			{
				return m_SongDataItem;
			}
		}

		/// <summary>
		/// songData を設定する
		/// </summary>
		/// <param name="value"></param>
		public void SetSongData( SongDataItem value )
		{
			m_SongDataItem = value;
		}

		/// <summary>
		/// ドキュメント元が自分ならば true を返す
		/// </summary>
		private bool m_Mine = false;
		
		/// <summary>
		/// 任意情報を返す
		/// </summary>
		private object m_AnyObject = null;

		/// <summary>
		/// 任意情報を返す
		/// </summary>
		public object AnyObject
		{
			get
			{
				return m_AnyObject;
			}
		}

		/// <summary>
		/// 任意情報を設定する
		/// </summary>
		/// <param name="obj"></param>
		public void SetAnyObject( object obj )
		{
			m_AnyObject = obj;
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DataObjectEx()
		{
			m_Mine = true;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="dataObject"></param>
		public DataObjectEx( IDataObject dataObject )
		{
			if( dataObject != null )
			{
				// The owner ID is the process ID of whoever made the data; a missing or non-int
				// value leaves m_Mine false.
				object pid = dataObject.GetData( OWNER_ID_FORMAT_NAME );
				if( pid is int )
				{
					int processId = (int)pid;
					m_Mine = (processId == Process.GetCurrentProcess().Id);
				}
				
				m_Filenames = dataObject.GetData( DataFormats.FileDrop ) as string[];

				// The song item is read only from our own process, because an object of this
				// format from another process could not be used here.
				if( m_Mine )
				{
					m_SongDataItem = dataObject.GetData( SongDataItem.DATA_FORMAT_TYPE_NAME ) as SongDataItem;
				}
				
				m_AnyObject = dataObject.GetData( ANYOBJECT_FORMAT_NAME );
			}
		}

		/// <summary>
		/// IDataObject を返す
		/// </summary>
		/// <returns></returns>
		public IDataObject GetDataObject()
		{
			DataObject dataObject = new DataObject();
			
			if( m_Filenames != null )
			{
				dataObject.SetData( DataFormats.FileDrop, m_Filenames );
			}
			
			if( m_SongDataItem != null )
			{
				dataObject.SetData( SongDataItem.DATA_FORMAT_TYPE_NAME, m_SongDataItem );
			}
			
			if( m_AnyObject != null )
			{
				// Passing false stops automatic conversion, so the object is offered only under
				// its own format name.
				dataObject.SetData( ANYOBJECT_FORMAT_NAME, false, m_AnyObject );
			}
			
			// The owner ID is always stamped, so the receiving DataObjectEx can set Mine for drags
			// inside the same process.
			dataObject.SetData( OWNER_ID_FORMAT_NAME, false, Process.GetCurrentProcess().Id );

			return dataObject;
		}

		/// <summary>
		/// ドキュメント元が自分ならば true を返す
		/// </summary>
		public bool Mine
		{
			get
			{
				return m_Mine;
			}
		}
	}
}
