/*
 * Holds an ordered list of SongRef entries that all belong to one XPodDb. CollectionBase runs
 * validation before each change: the base class rejects null and non-ISong values, and this class
 * also requires a SongRef from the same database. After a clear, insert or removal completes, the
 * database's Saved flag is cleared. The typed members and the explicit ISongs members all forward
 * to CollectionBase.List, so every insertion passes through that validation.
 */
using System;
using System.Collections;
using Britero.Lib;


namespace XPod.Core
{
	/// <summary>
	/// SongRef アイテムのコレクションです。
	/// </summary>
	public class SongRefs
		: SongsBase, ISongs, IXPodDbItem
	{
		/// <summary>
		/// このコレクションを保持するデータベースを返します。
		/// </summary>
		public XPodDb MasterDatabase
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{ 
				return m_MasterDatabase; 
			}
		}
		private XPodDb m_MasterDatabase;

		internal SongRefs(XPodDb db)
		{
			if (db == null)
				throw EF.ArgumentNullException("db");
			m_MasterDatabase = db;
		}

		#region CollectionBase 継承実装

		/// <summary>
		/// 追加するアイテムが有効かどうかの確認時に呼ばれます。
		/// </summary>
		protected override  void OnValidate(object value)
		{
			// Called before inserts and sets, so a SongRef from another XPodDb is refused before
			// the list changes.
			base.OnValidate (value);
			SongRef song = value as SongRef;
			if (song == null)
				throw EF.ArgumentException("value",value, "SongRef 型以外はコレクションに追加できません。");
			if (song.MasterDatabase != this.MasterDatabase)
				throw EF.ArgumentException("value",value, "異なるデータベースの要素は追加できません。");
		}

		/// <summary>
		/// コレクションの内容をクリアする前に呼ばれます。
		/// </summary>
		protected override void OnClear()
		{
			base.OnClear ();
		}
		/// <summary>
		/// コレクションの内容をクリアした後に呼ばれます。
		/// </summary>
		protected override void OnClearComplete()
		{
			base.OnClearComplete ();
			// Runs only after the list has actually been emptied; inserts and removals mark the
			// database unsaved in the same way.
			MasterDatabase.Saved = false;
		}

		/// <summary>
		/// コレクションにアイテムを挿入する前に呼ばれます。
		/// </summary>
		protected override void OnInsert(int index, object value)
		{
			base.OnInsert (index, value);
		}

		/// <summary>
		/// コレクションにアイテムを挿入した後に呼ばれます。
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete (index, value);
			this.MasterDatabase.Saved = false;
		}

		/// <summary>
		/// コレクションのアイテムを更新する前に呼ばれます。
		/// </summary>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			// The base OnSet throws NotSupportedException, so replacing an element through List
			// fails at this point and OnSetComplete is not reached that way.
			base.OnSet (index, oldValue, newValue);
		}

		/// <summary>
		/// コレクションのアイテムを更新した後に呼ばれます。
		/// </summary>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			base.OnSetComplete (index, oldValue, newValue);
			MasterDatabase.Saved = false;
		}

		/// <summary>
		/// コレクションのアイテムを削除する前に呼ばれます。
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
			base.OnRemove (index, value);
		}

		/// <summary>
		/// コレクションのアイテムを削除した後に呼ばれます。
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete (index, value);
			MasterDatabase.Saved = false;
		}
		#endregion

		#region ISongs メンバ

		/// <summary>
		/// List.Contains uses Equals, which SongRef does not override, so only the same SongRef
		/// instance matches, not another reference to the same Song.
		/// </summary>
		bool ISongs.Contains(ISong song)
		{
			return base.List.Contains(song);
		}

		int ISongs.IndexOf(ISong song)
		{
			return base.List.IndexOf(song);
		}

		/// <summary>
		/// Accepts any ISong, but List.Add runs OnValidate, so a plain Song or a foreign SongRef is
		/// rejected there.
		/// </summary>
		int ISongs.Add(ISong value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			return base.List.Add(value);
		}

		void ISongs.Remove(ISong value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			base.List.Remove(value);
		}

		void ISongs.Insert(int index, ISong value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			base.List.Insert(index, value);
		}

		ISong ISongs.this[int index]
		{
			get
			{
				return this[index];
			}
		}

		#endregion
		/// <summary>
		/// このコレクションに特定の値が含まれているかどうかを調べます。
		/// </summary>
		public bool Contains(SongRef song)
		{
			return base.List.Contains(song);
		}

		/// <summary>
		/// 特定のアイテムのインデックスを返します。
		/// </summary>
		public int IndexOf(SongRef song)
		{
			return base.List.IndexOf(song);
		}

		/// <summary>
		/// 新しいアイテムをコレクションの最後に追加します。
		/// </summary>
		public int Add(SongRef value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			return base.List.Add(value);
		}

		/// <summary>
		/// 特定の値と等しい最初のアイテムをコレクションから削除します。
		/// </summary>
		public void Remove(SongRef value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			base.List.Remove(value);
		}

		/// <summary>
		/// コレクションの特定のインデックスの場所にアイテムを追加します。
		/// </summary>
		public void Insert(int index, SongRef value)
		{
			if (value == null)
				throw EF.ArgumentNullException("value");
			base.List.Insert(index, value);
		}

		/// <summary>
		/// 特定のインデックスにあるコレクション アイテムの値を取得します。
		/// </summary>
		public SongRef this[int index]
		{	
			// Read-only. The cast holds because OnValidate admits only SongRef values.
			get {return (SongRef)base.List[index];}
		}
	}
}
