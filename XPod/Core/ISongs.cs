using System.Collections;

namespace XPod.Core
{
	/// <summary>
	/// ソングのリストを表すインターフェイスです。
	/// </summary>
	public interface ISongs : IXPodDbItem, IList
	{
		/// <summary>
		/// 特定のソングが ISongs インスタンス内にあるかどうかを判断します。
		/// </summary>
		/// <param name="song">判定するソング。</param>
		/// <returns>指定したソングが ISongs 内にあるばあい true、ないばあい false。</returns>
		bool Contains(ISong song);
		/// <summary>
		/// 特定のソングの ISongs 内のインデックスを判定します。
		/// </summary>
		/// <param name="song">判定するソング。</param>
		/// <returns>特定のソングの ISongs 内のインデックス。</returns>
		int IndexOf(ISong song);
		/// <summary>
		/// ソングを ISongs の末尾に追加します。
		/// </summary>
		/// <param name="song">追加するソング。</param>
		/// <returns>追加したソングのインデックス。</returns>
		int Add(ISong song);
		/// <summary>
		/// ソングを ISongs の指定したインデックスの位置に挿入します。
		/// </summary>
		/// <param name="index">挿入する位置のインデックス。</param>
		/// <param name="song">挿入するソング。</param>
		void Insert(int index, ISong song);
		/// <summary>
		/// ソングを ISongs から削除します。
		/// </summary>
		/// <param name="song">削除するソング。</param>
		void Remove(ISong song);
		/// <summary>
		/// ソングを ISongs から指定したインデックスのソングを取得する由のインデックサプロパティです。
		/// </summary>
		ISong this[int index] { get;  }
	}
}
