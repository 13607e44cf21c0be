/*
 * Copies every item of the given sequence into a private list at construction, so enumeration
 * walks that snapshot while the source collection may change.
 */
using System.Collections;

namespace Britero.Lib.Collections.Iter
{
	/// <summary>
	/// コレクションの複製を列挙します。列挙中に元のコレクションから要素を削除できます。
	/// </summary>
	public class IterIsolate : IEnumerable
	{
		private readonly ArrayList m_Items;

		public IterIsolate(IEnumerable items)
		{
			if (items == null)
				throw EF.ArgumentNullException("items");
			m_Items = new ArrayList();
			foreach (object item in items)
				m_Items.Add(item);
		}

		public IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}
}
