/*
 * Holds the child records of one parent record and prints them in order through Dump. Add, Remove
 * and the indexer setter reject null, so indexing always yields a Record.
 */
using System;
using System.Collections;
using System.IO;
using Britero.Lib;

namespace XPod.Core.ITunesDb
{
	///<summary>データベースレコードの配列</summary>
	public class Records : CollectionBase
	{
		///<summary>親</summary>
		public Record Parent { get { return this.m_Parent; } }
		private Record m_Parent;

		///<summary>コンストラクタ</summary>
		public Records(Record parent)
		{
			if( parent == null )
				throw EF.ArgumentNullException("parent");
			this.m_Parent = parent;
		}

		///<summary>要素を追加する。戻り値は要素の追加された位置を示す。</summary>
		public int Add(Record value)
		{
			if( value == null )
				throw EF.ArgumentNullException("value");
			// Returns the position reported by the underlying list, which is the new last index.
			return this.List.Add(value);
		}

		///<summary>要素を削除する。</summary>
		public void Remove(Record value)
		{
			if( value == null )
				throw EF.ArgumentNullException("value");
			this.List.Remove(value);
		}

		///<summary>指定した位置の要素を返す。null を返すことはない。</summary>
		public Record this[int index]
		{
			get
			{
				return (Record)this.List[index];
			}
			set
			{
				if( value == null )
					throw EF.ArgumentNullException("value");
				this.List[index] = value;
			}
		}

		///<summary>ダンプする。</summary>
		public void Dump(TextWriter wr, int indent)
		{
			int i = 0;
			foreach( Record rec in this.List ) {
				// Each child receives its position in the list, counting from 0, along with the
				// shared indent.
				rec.Dump(wr, indent, i++);
			}
		}

	}
}
