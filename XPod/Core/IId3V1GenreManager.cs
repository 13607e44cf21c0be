namespace XPod.Core
{
	/// <summary>
	/// Id3V1 のジャンルコードを名前ベースで管理するインターフェイスです。
	/// </summary>
	public interface IId3V1GenreManager
	{
		/// <summary>
		/// 指定したコードに対応したジャンル名を取得します。
		/// </summary>
		/// <param name="genreCode">ジャンル名コード。</param>
		/// <returns>
		/// ジャンル名。未登録または存在しない場合は、空の文字列を返します。
		/// </returns>
		string GetFromCode(byte genreCode);
	}
}
