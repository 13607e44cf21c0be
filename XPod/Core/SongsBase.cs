using System;
using System.Collections;

using Britero.Lib;

namespace XPod.Core
{
	/// <summary>
	/// ISongs 実装のためのベースクラス
	/// </summary>
	public abstract class SongsBase
		: CollectionBase
	{
		#region CollectionBase 継承実装

		/// <summary>
		/// 追加するアイテムが有効かどうかの確認時に呼ばれます。
		/// </summary>
		protected override void OnValidate(object value)
		{
			// Every derived collection accepts only non-null ISong items.
			if (value == null)
				throw EF.ArgumentNullException("value");
			if (! (value is ISong))
				throw EF.ArgumentException("value",value, "ISong 型以外はコレクションに追加できません。");
		}

		/// <summary>
		/// コレクションの内容をクリアする前に呼ばれます。
		/// </summary>
		protected override void OnClear()
		{
		}
		/// <summary>
		/// コレクションの内容をクリアした後に呼ばれます。
		/// </summary>
		protected override void OnClearComplete()
		{
		}

		/// <summary>
		/// コレクションにアイテムを挿入する前に呼ばれます。
		/// </summary>
		protected override void OnInsert(int index, object value)
		{
		}

		/// <summary>
		/// コレクションにアイテムを挿入した後に呼ばれます。
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
		}

		/// <summary>
		/// コレクションのアイテムを更新する前に呼ばれます。
		/// </summary>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			// Replacing an item by index is refused; remove and insert instead.
			throw new NotSupportedException();
		}

		/// <summary>
		/// コレクションのアイテムを更新した後に呼ばれます。
		/// </summary>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
		}

		/// <summary>
		/// コレクションのアイテムを削除する前に呼ばれます。
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
		}

		/// <summary>
		/// コレクションのアイテムを削除した後に呼ばれます。
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
		}

		#endregion
	}
}
