using System;
using System.IO;
using System.Text;

namespace XPod.Core.ITunesDb
{
	///<summary>iPod のデータベースのユーティリティ関数群</summary>
	public class Util
	{
		///<summary>コンストラクタ</summary>
		private Util()
		{
			// [Not instanciable]
		}

		///<summary>基準時刻 (Mac の計算方法を元にした値)</summary>
		private static readonly DateTime APPLE_EPOCH = new DateTime(1904, 1, 1);

		///<summary>iPodDatabase の時刻を C# の DateTime 型の値に変換する。</summary>
		public static DateTime FromAppleDate(int datetime)
		{
			// The field is an unsigned count of seconds from 1904-01-01, so a negative int is a
			// date after January 1972.
			return APPLE_EPOCH + TimeSpan.FromSeconds((uint)datetime);
		}

		///<summary>DateTime 型の日付を iPodDatabase の時刻に変換する。</summary>
		public static int ToAppleDate(DateTime datetime)
		{
			// Stored as an unsigned count of seconds from 1904, so dates up to 2040 round-trip.
			return (int)(uint)(datetime - APPLE_EPOCH).TotalSeconds;
		}

		///<summary>バイト配列の指定した位置にあるレコードを文字列化する。</summary>
		public static string GetRecordType(byte[] buf, int offset)
		{
			return ENCODING_MARK.GetString(buf, offset, 4);
		}

		///<summary>バイト配列の指定した位置にある 32 ビット整数値を int 型に変換する。</summary>
		public static int GetInt32(byte[] buf, int offset)
		{
			int intValue = 0;
			// Bytes are read from the highest address down and shifted in, which decodes
			// little-endian: bytes 01 02 00 00 give 0x0201 = 513.
			for( int i = offset + 3, count = 0; count < 4; ++count ) { // リトルエンディアンに気をつける事
				intValue <<= 8;
				intValue += buf[i];
				--i;
			}
			return intValue;
		}

		///<summary>指定したオフセットから始まるレコードの実体部分のサイズを返す。</summary>
		public static int GetSize(byte[] buf, int offset)
		{
			// The record holds two size fields, at offsets 4 and 8; whichever is larger is taken
			// as its size.
			int n = GetInt32(buf, offset + 4);
			int m = GetInt32(buf, offset + 8);
			return (m > n) ? m : n;
		}

		///<summary>バイト配列の指定した位置から始まるデータが iPod のレコードならば true を返す。</summary>
		public static bool IsRecord(byte[] buf, int offset)
		{
			// Only the first two bytes, "mh", are checked, so any record name starting with them
			// passes.
			return buf[offset + 0] == (byte)'m' && buf[offset + 1] == (byte)'h';
		}

		///<summary>12345(0x3039) という形式でダンプする。</summary>
		public static string DumpInt32(int value)
		{
			return string.Format("{0}({1})", value, value.ToString("X"));
		}



		///<summary>データベースで使用される文字列のエンコーディング</summary>
		public static readonly Encoding ENCODING_MARK = Encoding.ASCII;
		///<summary>文字列データのエンコーディング</summary>
		public static readonly Encoding ENCODING_DATA = Encoding.Unicode;
		///<summary>コンパイル時点で既定のコードページを使用する Encoding オブジェクト</summary>
		public static readonly Encoding ENCODING_LOCAL = Encoding.Default;



		///<summary>バッファを書き出す。</summary>
		///<remarks>ストリームに byte 配列を出力する。</remarks>
		public static void Write(Stream st, byte[] bytes)
		{
			st.Write(bytes, 0, bytes.Length);
		}

		///<summary>32 ビット整数を出力する。</summary>
		public static void Write(Stream st, int value)
		{
			// Least significant byte first, the inverse of GetInt32.
			st.WriteByte((byte)((value     ) & 0xFF));
			st.WriteByte((byte)((value >>  8) & 0xFF));
			st.WriteByte((byte)((value >> 16) & 0xFF));
			st.WriteByte((byte)((value >> 24) & 0xFF));
		}

		///<summary>0 を指定した個数出力する。</summary>
		public static void WriteZeros(Stream st, int bytes)
		{
			for( int i = 0; i < bytes; i++ )
				st.WriteByte(0);
		}

	}
}
