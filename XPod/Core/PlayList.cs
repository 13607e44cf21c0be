using System;
using System.Collections;
using Britero.Lib;

namespace XPod.Core
{
	///<summary>プレイリスト</summary>
	///<remarks>
	///	newPlayList.Songs.Add(song.ID);<br/>
	///<br/>
	///	※ プレイリスト同士 で AddRange(...) を実行しないこと。
	///</remarks>
	public class PlayList : IXPodDbItem
	{
		private XPodDb m_MasterDatabase;
		///<summary>マスタデータベース</summary>
		///<remarks>XPodDb オブジェクトを返す。null を返すことはない。</remarks>
		public XPodDb MasterDatabase { get { return this.m_MasterDatabase; } }

		private string m_Name = "";
		///<summary>コンストラクタ</summary>
		internal PlayList(XPodDb db, string name)
		{
			if( db == null )
				throw EF.ArgumentNullException("db");
			if( name == null )
				throw EF.ArgumentNullException("name");
			this.m_MasterDatabase = db;
			// Names must be unique within the database, compared ignoring case.
			if( this.MasterDatabase.PlayLists.Contains(name) ) 
				throw new XPodInvalidOperationException("この名前のプレイリストは既に登録されています。");
			this.Name = name;
			this.m_Songs = new SongRefs(db);
		}

		///<summary>名前</summary>
		public string Name
		{
			get { return this.m_Name; }
			set
			{
				if( value == null )
					throw EF.ArgumentNullException("value");
				if( value.Length == 0 )
					throw new XPodInvalidOperationException("プレイリストの名前は 1 文字以上を指定して下さい。");
				// A rename that differs only in case, such as "Rock" to "rock", returns here
				// without changing the stored name.
				if( NameComparer.Compare(this.m_Name, value) == 0 )
					return;
				// This runs after the equality check above, so a playlist does not fail against
				// its own current name.
				if( this.MasterDatabase.PlayLists.Contains(value) )
					throw new XPodInvalidOperationException("プレイリストの名前が重複するため、名前の変更はできまえせん。");
				this.m_Name = value;
				// The collection is kept sorted by name, so it is re-sorted after every rename.
				this.MasterDatabase.PlayLists.OnPlayListNameChanged();
				this.MasterDatabase.Saved = false;
			}
		}

		private SongRefs m_Songs;
		///<summary>プレイリストに含まれる楽曲</summary>
		///<remarks>楽曲を追加する場合は、
		///マスタライブラリに存在する楽曲の ID ( Song.ID プロパティ ) を指定する。<br/>
		///<br/>
		///<code>//// masterDb は存在する XPodDb のオブジェクト
		///PlayList newPlayList = masterDb.PlayLists.NewPlayList();
		///foreach( Song song in masterDb.Songs ) {
		///    newPlayList.Songs.Add(song.ID);
		///}
		///</code>
		///</remarks>
		public SongRefs Songs{ get { return this.m_Songs; } }

		///<summary>文字列化する。</summary>
		public override string ToString()
		{
			return string.Format("PlayList: '{0}'  has {1} songs.", this.Name, this.Songs.Count);
		}

		///<summary>この型の IComparer を返す。</summary>
		public static readonly ComparerImpl Comparer = new ComparerImpl();

		/// <summary>この型の IComparer</summary>
		public class ComparerImpl : IComparer
		{
			int IComparer.Compare(object o1, object o2){ return Compare((PlayList)o1, (PlayList)o2); }
			///<summary>2 つのオブジェクトを比較する。</summary>
			/// <param name="o1">1 つ目の比較対象。</param>
			/// <param name="o2">2 つ目の比較対象。</param>
			/// <returns>o1 と o2 が等しい場合、ゼロです。o1 が o2 より小さい場合、ゼロより小さい数値。o1 が o2 より大きい場合、ゼロより大きい数値です。</returns>
			public int Compare(PlayList o1, PlayList o2)
			{
				return NameComparer.Compare(o1.Name, o2.Name);
			}

		}

		///<summary>この型の Name プロパティ専用 IComparer を返す。</summary>
		public static readonly NameComparerImpl NameComparer = new NameComparerImpl();
		/// <summary>この型の Name プロパティ専用 IComparer</summary>
		public class NameComparerImpl : IComparer
		{
			int IComparer.Compare(object o1, object o2){ return Compare((string)o1, (string)o2); }
			///<summary>2 つのオブジェクトを比較する。</summary>
			/// <param name="o1">1 つ目の比較対象。</param>
			/// <param name="o2">2 つ目の比較対象。</param>
			/// <returns>o1 と o2 が等しい場合、ゼロです。o1 が o2 より小さい場合、ゼロより小さい数値。o1 が o2 より大きい場合、ゼロより大きい数値です。</returns>
			public int Compare(string o1, string o2)
			{
				// Names compare ignoring case using the current culture; this one rule drives both
				// sorting and duplicate detection.
				return String.Compare(o1, o2, true);
			}
		}
	}
}
