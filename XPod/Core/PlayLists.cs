/*
 * Keeps every playlist of one database in name order and marks that database unsaved after each
 * change. The CollectionBase hooks do the work: OnValidate admits only playlists of the same
 * database. OnInsertComplete re-sorts after every insertion, so Add and Insert both leave the list
 * ordered by name, ignoring case. PlayList calls OnPlayListNameChanged after a rename to restore
 * the order.
 */
using System;
using System.Collections;
using Britero.Lib;

namespace XPod.Core
{
	///<summary>プレイリストのコレクション</summary>
	public class PlayLists : CollectionBase, IXPodDbItem
	{
		///<summary>要素をソートする。</summary>
		public void Sort()
		{
			// Sort works on InnerList, which bypasses the CollectionBase hooks. Clearing and
			// refilling here therefore neither re-enters OnInsertComplete nor marks the database
			// unsaved.
			PlayList[] arr = (PlayList[])this.InnerList.ToArray(typeof(PlayList));
			Array.Sort(arr, PlayList.Comparer);
			this.InnerList.Clear();
			foreach( PlayList pl in arr ) this.InnerList.Add(pl);
		}

		private XPodDb m_MasterDatabase;
		///<summary>マスタデータベース</summary>
		///<remarks>XPodDb オブジェクトを返す。null を返すことはない。</remarks>
		public XPodDb MasterDatabase { get { return this.m_MasterDatabase; } }

		internal PlayLists(XPodDb db)
		{
			if( db == null )
				throw EF.ArgumentNullException("db");
			this.m_MasterDatabase = db;
		}

		///<summary>追加しようとするオブジェクトの検証</summary>
		protected override void OnValidate(object value)
		{
			if( value == null )
				throw EF.ArgumentNullException("value");
			if( !(value is PlayList) )
				throw EF.ArgumentException("value", value, "PlayList 型以外はコレクションに追加できません。");
			if( ((PlayList)value).MasterDatabase != this.MasterDatabase )
				throw EF.ArgumentException("value", value, "異なるデータベースの要素は追加できません。");
		}

		///<summary>コレクションを空にする前の動作</summary>
		protected override void OnClear() { }
		///<summary>コレクションを空にした後の動作</summary>
		protected override void OnClearComplete()
		{
			this.MasterDatabase.Saved = false;
		}

		///<summary>コレクションにインデックスが指定された要素を挿入する前の動作</summary>
		protected override void OnInsert(int index, object value) { }
		///<summary>コレクションにインデックスが指定された要素を挿入した後の動作</summary>
		protected override void OnInsertComplete(int index, object value)
		{	
			this.Sort();
			this.MasterDatabase.Saved = false;
		}

		///<summary>コレクション内の指定されたインデックスにある要素の値を設定する前の動作</summary>
		protected override void OnSet(int index, object oldValue, object newValue) 
		{
			// Replacing an element through the IList indexer always fails. A playlist has to be
			// removed and another inserted instead.
			throw new NotSupportedException();
		}
		///<summary>コレクション内の指定されたインデックスにある要素の値を設定した後の動作</summary>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			this.MasterDatabase.Saved = false;
		}

		///<summary>コレクションから要素を削除する前の動作</summary>
		protected override void OnRemove(int index, object value) { }
		///<summary>コレクションから要素を削除した後の動作</summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			this.MasterDatabase.Saved = false;
		}

		///<summary>指定した名前の新しいプレイリストを追加する。</summary>
		///<returns>追加したプレイリスト</returns>
		public PlayList Add(string name)
		{
			if( name == null )
				throw EF.ArgumentNullException("name");
			// The PlayList constructor itself throws if the name is already used, so a duplicate
			// never reaches the collection.
			PlayList playList = new PlayList(this.MasterDatabase, name);
			this.Add(playList);
			return playList;
		}

		///<summary>簡易検索</summary>
		public bool Contains(string name)
		{
			return this.IndexOf(name) >= 0;
		}

		///<summary>簡易検索</summary>
		public int IndexOf(string name)
		{
			if( name == null )
				throw EF.ArgumentNullException("name");
			int i = 0;
			foreach( PlayList p in this.List ) {
				// Names match ignoring case, so Contains("rock") is true when a playlist named
				// "Rock" exists.
				if( PlayList.NameComparer.Compare(p.Name, name) == 0 )
					return i;
				++i;
			}
			return -1;
		}

		///<summary>指定したプレイリストが存在するか</summary>
		public bool Contains(PlayList playList)
		{
			return this.List.Contains(playList);
		}

		///<summary>指定したプレイリストの位置を返す</summary>
		public int IndexOf(PlayList playList)
		{
			return this.List.IndexOf(playList);
		}

		///<summary>プレイリストを追加する」</summary>
		public int Add(PlayList value)
		{
			if( value == null )
				throw EF.ArgumentNullException("value");
			this.List.Add(value);
			// The insertion re-sorts the list, so the position is looked up afterwards instead of
			// being taken from the list's Add result.
			return this.IndexOf(value);
		}

		///<summary>プレイリストを削除する</summary>
		public void Remove(PlayList value)
		{
			if( value == null )
				throw EF.ArgumentNullException("value");
			this.List.Remove(value);
		}

		///<summary>指定した位置に挿入する。</summary>
		public void Insert(int index, PlayList value)
		{
			if( value == null )
				throw EF.ArgumentNullException("value");
			// The index only decides where the item lands briefly; the sort that follows moves it
			// to its place by name.
			this.List.Insert(index, value);
		}

		///<summary>プレイリストを取得する。</summary>
		public PlayList this[int index]
		{
			get { return (PlayList)this.List[index]; }
		}

		///<summary>コレクションに新しいプレイリストを登録する。</summary>
		public PlayList NewPlayList()
		{
			string name = "New PlayList";
			string newName = "";
			int count = 1;
			// Tries "New PlayList", then "New PlayList2", "New PlayList3" and so on. If the first
			// two names exist, count reaches 3 and the new playlist is named "New PlayList3".
			while( true ) {
				newName = name + (count > 1 ? count.ToString() : "");
				if( !this.Contains(newName) )
					break;
				++count;
			}
			PlayList p = new PlayList(this.MasterDatabase, newName);
			this.Add(p);
			return p;
		}

		///<summary>プレイリスト名が変更されたら Sort() を実行する。</summary>
		internal void OnPlayListNameChanged()
		{
			this.Sort();
		}
	}
}
