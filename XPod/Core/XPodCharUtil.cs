/*
 * Converts characters between the Microsoft and Apple code choices one character at a time, using
 * two 65536-entry lookup tables that the static constructor builds. Both tables start as identity
 * and then override six entries each, so only the listed characters change. Because each char maps
 * to exactly one char, the converted strings keep their length.
 */
using System;

namespace XPod.Core
{
	/// <summary>
	/// XPodCharUtil の概要の説明です。
	/// </summary>
	/// <remarks>
	/// Microsoft と Apple でコードが異なるため、変換が必要なコードを変換する。
	/// Microsoft のほうで与えられた文字が使用されていたら、Apple が使用するコードに変換
	/// する。
	/// </remarks>
	public class XPodCharUtil
	{
		private XPodCharUtil()
		{
			// 通常はインスタンスを作られる必要はありません
		}

		static readonly char[] m_MicrosoftToApple;
		static readonly char[] m_AppleToMicrosoft;

		static XPodCharUtil()
		{
			// One slot exists for every possible char value, so indexing with any char can never
			// go out of range.
			m_MicrosoftToApple = new char[ 0x10000];
			m_AppleToMicrosoft = new char[ 0x10000];
			
			for(int i=0; i<=0xFFFF; ++i)
			{
				// デフォルトの値は Identity(同値) にしておく
				m_MicrosoftToApple[i] = (char)i;
				m_AppleToMicrosoft[i] = (char)i;
			}

			// -----------------------------------------------------------
			//	 ― 水平線 ⇔ EMダッシュ
			//	 ～ 全角チルダ ⇔ 波ダッシュ
			//	 ∥ 平行記号 ⇔ 双柱
			//	 ￠ ⇔ セント記号
			//	 ￡ ⇔ ポンド記号
			//	 ￢ ⇔ 否定記号
			m_MicrosoftToApple[0x2015] = '—';
			// For example, M2A("a～") leaves 'a' as it is and replaces the full-width tilde with
			// the wave dash, giving a two-character result.
			m_MicrosoftToApple[0xFF5E] = '〜';
			m_MicrosoftToApple[0x2225] = '‖';
			m_MicrosoftToApple[0xFFE0] = '¢';
			m_MicrosoftToApple[0xFFE1] = '£';
			m_MicrosoftToApple[0xFFE2] = '¬';

			m_AppleToMicrosoft[0x2014] = '―';
			m_AppleToMicrosoft[0x301C] = '～';
			m_AppleToMicrosoft[0x2016] = '∥';
			m_AppleToMicrosoft[0xA2] = '￠';
			m_AppleToMicrosoft[0xA3] = '￡';
			m_AppleToMicrosoft[0xAC] = '￢';
		}

		public static char A2M(char ch)
		{
			// Characters missing from the override list come back unchanged, because of the
			// identity fill above.
			return m_AppleToMicrosoft[ch];
		}

		public static char M2A(char ch)
		{
			return m_MicrosoftToApple[ch];
		}

		public static string A2M(string str)
		{
			// ここは速度が重要なので、foreach よりも列挙子を直接使用して 
			// 高速化を図る
			System.Text.StringBuilder sb = new System.Text.StringBuilder(str.Length);
			
			char ch;
			System.CharEnumerator enumerator = str.GetEnumerator();
			while(enumerator.MoveNext())
			{
				ch = enumerator.Current;
				sb.Append(m_AppleToMicrosoft[ch]);
			}
				
			return sb.ToString();
		}

		public static string M2A(string str)
		{
			// ここは速度が重要なので、foreach よりも列挙子を直接使用して 
			// 高速化を図る
			System.Text.StringBuilder sb = new System.Text.StringBuilder(str.Length);

			char ch;
			System.CharEnumerator enumerator = str.GetEnumerator();
			while(enumerator.MoveNext())
			{
				ch = enumerator.Current;
				sb.Append(m_MicrosoftToApple[ch]);
			}
			
			return sb.ToString();
		}

	}//public class XPodCharUtil
}
