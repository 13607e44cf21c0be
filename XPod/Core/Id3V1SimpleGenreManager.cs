/*
 * Keeps a table from ID3v1 genre code to genre name. Add overwrites any existing entry for the
 * same code.
 */
using System;
using System.Collections;

namespace XPod.Core
{
	///<summary>ID3V1 ジャンル管理のための簡易実装</summary>
	public class Id3V1SimpleGenreManager : IId3V1GenreManager
	{
		private IDictionary m_Genres = new Hashtable();

		///<summary>ジャンルを登録する。</summary>
		public void Add(byte code, string name)
		{
			m_Genres[code] = name;
		}

		///<summary>ジャンルを登録解除する。</summary>
		public void Remove(byte code)
		{
			m_Genres.Remove(code);
		}

		///<summary>ID3V1 ジャンルをすべて登録解除する</summary>
		public void Clear()
		{
			m_Genres.Clear();
		}

		///<summary>コードから文字列を取得する。</summary>
		public string GetFromCode(byte genreCode)
		{
			if( m_Genres.Contains(genreCode) )
				return (string)m_Genres[genreCode];
			// Codes that are not registered yield an empty string rather than null.
			return "";
		}
	}
}
