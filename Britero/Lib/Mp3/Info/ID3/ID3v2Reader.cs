/*
 * Parses the ID3v2 header at the start of the file and records the tag length and the file offset
 * where MPEG frames begin. It then loads the tag body into a ByteBuffer, which undoes
 * unsynchronisation when the header flag is set. A version-specific frame reader walks the frame
 * headers in that buffer. Text frames are decoded by GetString according to their leading encoding
 * byte, and the results override fields that may already hold ID3v1 values. Title parts and artist
 * parts are joined with " / ". Every Frame points into the one shared ByteBuffer, and GetData
 * seeks within it, so frames are read strictly one after another.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Britero.Lib.Mp3.Info.Util;

namespace Britero.Lib.Mp3.Info.ID3 {
	/// <summary>
	/// ID3v2タグを読み取るためのクラスです。
	/// </summary>
	public class ID3v2Reader {
		/// <summary>
		/// Separator placed between the non-empty TIT1/TIT2/TIT3 values and between the
		/// TPE1/TPE2/TPE3 values.
		/// </summary>
		private const string END_FRAGMENT = " / ";

		private static readonly Encoding tagEncoding = Encoding.ASCII;
		/// <summary>
		/// Used for encoding byte 0 when the caller passes null.
		/// </summary>
		private static readonly Encoding iso8859_1   = Encoding.GetEncoding("ISO-8859-1");
		private static readonly Encoding unicodeBE   = Encoding.BigEndianUnicode;
		private static readonly Encoding unicodeLE   = Encoding.Unicode;
		/// <summary>
		/// Group 1 captures an optional leading "(digits)" and group 2 the rest: "(17)Rock" gives
		/// 17 and "Rock", while "Rock" leaves group 1 unmatched.
		/// </summary>
		private static readonly Regex    reGenreSplit = new Regex(@"^(?:\((\d+)\))?(.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Padding bytes or stray data fail this match, and the frame walk then stops.
		/// </summary>
		private static readonly Regex    reFrameId = new Regex(@"^[0-9A-Z]+$");

		/// <summary>
		/// ID3v2 タグを取得します。ただし、ID3v2 タグが無い場合には例外の送出、戻り値でのお知らせ
		/// 何れも行いません。ID3v2 タグの存在は Mp3Info の HasID3v2Tag で確認して下さい。
		/// </summary>
		/// <param name="mp3info">情報を取得する Mp3Info オブジェクト</param>
		/// <param name="st">ID3v2 Tag の取得元となる FileStream</param>
		/// <param name="notUnicodeEncoding">標準では ISO-8859-1 です。ISO-8859-1 及び UNICODE を使用しない
		/// 場合にエンコードに使用する Encoding クラスを指定して下さい</param>
		internal static void Get(Mp3Info mp3info, System.IO.FileStream st, System.Text.Encoding notUnicodeEncoding) {
			mp3info.HasID3v2Tag = false;
			if (notUnicodeEncoding == null) {
				notUnicodeEncoding = iso8859_1;
			}
			// Any exception, such as a short read, ends parsing silently and keeps the values
			// already assigned to mp3info.
			try {
				// TAG size
				int iTagLen = 0;
				// Tag version
				int iTagVersion = 0;
				// フラグ
				bool bUnsynchronisation, bExtendedHeader, bExperimental, bFooter;
				bUnsynchronisation = bExtendedHeader = bExperimental = bFooter = false;

				//
				// Headerを読み込み要件を満たしているか確認
				//
				// 念のため、信じるな
				st.Seek(0, System.IO.SeekOrigin.Begin);

				// The 10-byte header holds "ID3", a major and a revision byte, one flag byte and
				// four synchsafe size bytes.
				byte[] header_buf = new byte[10];

				// ヘッダーがいけなかったら終わり
				if (st.Read(header_buf, 0, header_buf.Length) != header_buf.Length) {
					return;
				}

				// Identifier 'ID3'
				string sId3 = tagEncoding.GetString(header_buf, 0, 3);
				if (sId3 != "ID3") {
					return;
				}

				// Version
				iTagVersion = (header_buf[3] << 8) | header_buf[4];

				// 今のところ、バージョンは 0x300 (2.3) , 0x0400 (2.4) にしか対応していないので抑止
				if (iTagVersion > 0x400) {
					// The version packs the major byte over the revision byte: 03 00 gives 0x300
					// and 04 00 gives 0x400, while 04 01 gives 0x401 and is rejected.
					return;
				}

				// TAG size
				iTagLen = GetSize7_4(header_buf, 6);
				// Flag field
				{
					// Bit 0x80 marks unsynchronisation, 0x40 an extended header, 0x20 experimental
					// and 0x10 a footer.
					byte flag = header_buf[5];
					bUnsynchronisation = (flag & 0x80) != 0;
					bExtendedHeader = (flag & 0x40) != 0;
					bExperimental = (flag & 0x20) != 0;
					bFooter = (flag & 0x10) != 0;
				}
				// The stored size excludes the 10-byte header.
				mp3info.Id3v2HeaderLength = iTagLen;
				// For example, a size of 1000 with a footer puts the audio at 1000 + 10 + 10 =
				// 1020.
				mp3info.MpegFramesFileOffset = iTagLen + header_buf.Length + (bFooter ? 10 : 0);
				// This is set before any frame is read, so a later failure still reports the tag
				// as present, with a valid audio offset.
				mp3info.HasID3v2Tag = true;

				// Returning here keeps the header length and audio offset already stored but reads
				// no frame text.
				if (bExtendedHeader || (header_buf[5] & 0x03) != 0) {
					// 拡張ヘッダがあるか、非シンクセーフな Tag は読みません。
					return;
				}

				//
				// Frames まで読み戻る
				//

				ByteBuffer bb = new ByteBuffer(st, iTagLen, bUnsynchronisation);
				// bb was filled from the stream position just past the header, so its position 0
				// is the first frame byte.
				int iExtendedHeaderLength = 0;

				if (bExtendedHeader && iTagVersion >= 0x300) {
					// 拡張ヘッダがある、しかもバイト数が足りていれば

					// サイズ読み取り
					byte[] buf4 = new byte[4];
					if (bb.Read(buf4, 0, buf4.Length) != buf4.Length) {
						return;
					}
					iExtendedHeaderLength = GetSize7_4(buf4, 0);

					// 読み捨て
					bb.Seek(iExtendedHeaderLength - buf4.Length, SeekOrigin.Current);
				}

				//
				// 情報読み取り
				//
				IFrameReader frameReader = null;

				// Version 2.2 uses 6-byte headers with 3-character IDs, while 2.3 and 2.4 use
				// 10-byte headers with 4-character IDs.
				if (iTagVersion < 0x300) {
					// V 2.2
					frameReader = new FrameReaderV2_2();
				}
				else if (iTagVersion < 0x400) {
					// V 2.3
					frameReader = new FrameReaderV2_3();
				}
				else {
					// V 2.4
					frameReader = new FrameReaderV2_4();
				}

				//
				// タグのサイズから前の tag (拡張ヘッダ, footer) のサイズを引いた値でループ
				//

				int iFrameLen = iTagLen - iExtendedHeaderLength - (bFooter ? 10 : 0);
				// An empty string or -1 means the frame was not seen, so the matching mp3info
				// field keeps its earlier value.
				string id3_group_title = "";
				string id3_artist = "";
				string id3_alt_artist = "";
				string id3_composer = "";
				string id3_album = "";
				string id3_title = "";
				string id3_conductor = "";
				string id3_sub_title = "";
				int    id3_genre_code    = -1;
				string id3_v2_genre      = "";
				int id3_track     = -1;
				int id3_year      = -1;

				int start_position = bb.Position;
				// Consumed bytes are counted from bb's position, and the limit leaves out the
				// footer. A reader returns Frame.Empty, whose ID is "", on a short read or an
				// invalid ID, which ends the walk.
				while (bb.Position - start_position < iFrameLen) {
					Frame frame = frameReader.GetFrame(bb);
					if (frame.FrameId.Length == 0) {
						// フレーム終了
						break;
					}
					// Data of skipped frames has already been stepped over by the reader's seek.
					if (!frame.Compressed && !frame.Encrypted) {
						// ID 取得
						string frameid = frame.FrameId;
						// If a frame ID repeats, the later frame overwrites the earlier value.
						switch (frameid) {
							case "TP1":		// バージョンにより FrameId が異なるものは
							case "TPE1":	// 両方チェックします。
								id3_artist = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TP2":
							case "TPE2":
								id3_alt_artist = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TP3":
							case "TPE3":
								id3_conductor = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TCM":
							case "TCOM":
								id3_composer = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TCO":
							case "TCON":
								id3_v2_genre = GetGenre(GetString(frame.GetData(), notUnicodeEncoding), ref id3_genre_code);
								break;
							case "TT1":
							case "TIT1":
								id3_group_title = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TT2":
							case "TIT2":
								id3_title = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TT3":
							case "TIT3":
								id3_sub_title = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TAL":
							case "TALB":
								id3_album = GetString(frame.GetData(), notUnicodeEncoding);
								break;
							case "TRK":
							case "TRCK":
								id3_track = GetInt(frame.GetData());
								break;
							case "TYE":
							case "TYER":
								id3_year = GetInt(frame.GetData());
								break;
						}
					}
				}
				// TIT1 "Suite", TIT2 "Allegro" and an empty TIT3 give "Suite / Allegro". When all
				// three are empty, the ID3v1 title stays.
				if (id3_title.Length + id3_sub_title.Length + id3_group_title.Length > 0) {
					mp3info.Id3Title = id3_group_title;
					if (id3_title.Length > 0) {
						if (mp3info.Id3Title.Length > 0) {
							mp3info.Id3Title += END_FRAGMENT;
						}
						mp3info.Id3Title += id3_title;
					}
					if (id3_sub_title.Length > 0) {
						if (mp3info.Id3Title.Length > 0) {
							mp3info.Id3Title += END_FRAGMENT;
						}
						mp3info.Id3Title += id3_sub_title;
					}
				}

				if (id3_artist.Length + id3_alt_artist.Length + id3_conductor.Length > 0) {
					mp3info.Id3Artist = id3_artist;
					if (id3_alt_artist.Length > 0) {
						if (mp3info.Id3Artist.Length > 0) {
							mp3info.Id3Artist += END_FRAGMENT;
						}
						mp3info.Id3Artist += id3_alt_artist;
					}
					if (id3_conductor.Length > 0) {
						if (mp3info.Id3Artist.Length > 0) {
							mp3info.Id3Artist += END_FRAGMENT;
						}
						mp3info.Id3Artist += id3_conductor;
					}
				}

				// A code in byte range is stored in Id3Genre together with the text; otherwise
				// only non-empty text is stored.
				if (id3_genre_code >= 0 && id3_genre_code <= 255) {
					mp3info.Id3Genre   = (byte)id3_genre_code;
					mp3info.Id3v2Genre = id3_v2_genre;
				}
				else {
					if (id3_v2_genre.Length > 0) {
						mp3info.Id3v2Genre = id3_v2_genre;
					}
				}

				// GetInt returns 0 for non-numeric text, so such a frame still stores 0.
				if (id3_track >= 0) {
					mp3info.Id3TrackNumber = id3_track;
				}

				if (id3_year >= 0) {
					mp3info.Id3Year = id3_year;
				}

				if (id3_album.Length > 0) {
					mp3info.Id3Album = id3_album;
				}

				if (id3_composer.Length > 0) {
					mp3info.Id3Composer = id3_composer;
				}
			}
			catch (Exception) {
				// 読み込んだサイズが足りないなどの原因で例外発生します。
			}
		}

		/// <summary>
		/// For "(17)Rock", genreCode becomes 17 and "Rock" is returned; for "(17)" alone, the
		/// result is "".
		/// </summary>
		private static string GetGenre(string s, ref int genreCode) {
			string ret = "";
			Match m = reGenreSplit.Match(s);
			if (m.Groups[2].Value.Length > 0) {
				ret = m.Groups[2].Value;
			}
			// If int.Parse throws, for example on overflow, genreCode keeps its value.
			if (m.Groups[1].Success) {
				try {
					genreCode = int.Parse(m.Groups[1].Value);
				}
				catch(Exception) {}
			}
			return ret;
		}

		/// <summary>
		/// The first byte selects the encoding: 0 uses notUnicodeEncoding, 1 is UTF-16 with a BOM,
		/// 2 is UTF-16 BE and 3 is UTF-8. Any other value, or an empty buffer, gives "".
		/// </summary>
		private static string GetString(byte[] buf, Encoding notUnicodeEncoding) {
			if (buf.Length < 1) {
				return "";
			}
			string s;

			//
			// 先頭文字が 1 : UNICODE BOM アリ
			//

			// WMP10 では UNICODE BOM 付き、又 UTF-16 LE
			// WMP11 では UTF-16 BE (BOM 無し), UTF-8, UNICODE BOM 付き UTF-16 LE, ANSI(ISO-8859-1)
			if (buf[0] == 1) {
				// o skips the encoding byte, plus the two BOM bytes once one is matched.
				int o = 1;
				Encoding e = unicodeLE;

				if (buf.Length > 2 && buf[1] == 0xff && buf[2] == 0xfe) {
					o += 2;
				}
				else if (buf.Length > 2 && buf[1] == 0xfe && buf[2] == 0xff) {
					o += 2;
					e = unicodeBE;
				}
				else{
					// Encoding byte 1 with no recognised BOM gives "".
					return "";
				}
				s = e.GetString(buf, o, buf.Length - o);
			}
			else if (buf[0] == 2) {
				// UTF-16 BE (BOM 無し)
				s = unicodeBE.GetString(buf, 1, buf.Length - 1);
			}
			else if (buf[0] == 3) {
				// UTF-8
				s = Encoding.UTF8.GetString(buf, 1, buf.Length - 1);
			}
			else if (buf[0] == 0) {
				// ISO-8859-1
				s = notUnicodeEncoding.GetString(buf, 1, buf.Length - 1);
			}
			else {
				return "";
			}
			// Only one trailing NUL terminator is removed; earlier NULs stay in the string.
			if (s.Length > 0 && s.Substring(s.Length - 1, 1) == "\0") {
				s = s.Substring(0, s.Length - 1);
			}

			return s.Trim();
		}

		/// <summary>
		/// 数字を取得する。文字列中から数字を抽出するわけではない
		/// </summary>
		/// <param name="buf">取得元</param>
		/// <returns></returns>
		private static int GetInt(byte[] buf) {
			// Leading digits are read until the first non-digit: "7/12" gives 7, and "abc" or ""
			// gives 0.
			string s = GetString(buf, iso8859_1);
			int f = 0;
			foreach (char c in s) {
				if ((c < '0') || ('9' < c)) {
					break;
				}
				f *= 10;
				f += c - '0';
			}
			return f;
		}

		//
		// ここから、シンクセーフ整数関連
		//

		/// <summary>
		/// ３バイトのシンクセーフ整数をデコードする
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		private static int GetSize7_3(byte[] array, int offset) {
			int n = 0;
			n += (array[offset++] & 0x7f) << 7 << 7;
			n += (array[offset++] & 0x7f) << 7;
			n += (array[offset++] & 0x7f);
			return n;
		}

		/// <summary>
		/// ４バイトのシンクセーフ整数をデコードする
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		private static int GetSize7_4(byte[] array, int offset) {
			// Only the low 7 bits of each byte count: bytes 00 00 02 01 give 2*128 + 1 = 257.
			int n = 0;
			n += (array[offset++] & 0x7f) << 7 << 7 << 7;
			n += (array[offset++] & 0x7f) << 7 << 7;
			n += (array[offset++] & 0x7f) << 7;
			n += (array[offset++] & 0x7f);
			return n;
		}

		//
		// ここから、非シンクセーフ整数関連
		//

		/// <summary>
		/// ３バイトの非シンクセーフ整数をデコードする
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		private static int GetSize8_3(byte[] array, int offset) {
			// Plain big-endian: 00 01 00 gives 256.
			int n = 0;
			n += array[offset++] * 256 * 256;
			n += array[offset++] * 256;
			n += array[offset++];
			return n;
		}

		/// <summary>
		/// ４バイトの非シンクセーフ整数をデコードする
		/// </summary>
		/// <param name="array"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		private static int GetSize8_4(byte[] array, int offset) {
			// Plain big-endian, used for v2.3 frame sizes: 00 00 01 00 gives 256.
			int n = 0;
			n += array[offset++] * 256 * 256 * 256;
			n += array[offset++] * 256 * 256;
			n += array[offset++] * 256;
			n += array[offset++];
			return n;
		}

		/// <summary>
		/// GetFrame reads one header at bb's position and returns a Frame that locates its data. It
		/// leaves the position after that data.
		/// </summary>
		private interface IFrameReader {
			Frame GetFrame(ByteBuffer byteBuffer);
		}

		/// <summary>
		/// Holds a frame's ID, flags and data location within the shared ByteBuffer; the bytes are
		/// read only when GetData is called.
		/// </summary>
		private struct Frame {
			/// <summary>
			/// Its empty FrameId is what the frame loop treats as the end of the frames.
			/// </summary>
			public static readonly Frame Empty = new Frame("", 0, false, false, null, 0, 0);

			public string FrameId {
				get {
					return m_FrameId;
				}
			}
			public int HeaderSize {
				get {
					return m_HeaderSize;
				}
			}
			public bool Encrypted {
				get {
					return m_Encrypted;
				}
			}
			public bool Compressed {
				get {
					return m_Compressed;
				}
			}
			public int DataStart {
				get {
					return m_DataStart;
				}
			}
			public int DataLength {
				get {
					return m_DataLength;
				}
			}
			private string m_FrameId;
			private int m_HeaderSize;
			private bool m_Encrypted;
			private bool m_Compressed;
			private ByteBuffer m_ByteBuffer;
			private int m_DataStart;
			private int m_DataLength;

			/// <summary>
			/// frameId must not be null, and buf may be null only when dataLength is 0 or less.
			/// </summary>
			public Frame(string frameId, int headerSize, bool encrypted, bool compressed, ByteBuffer buf, int dataStart, int dataLength) {
				if (frameId == null) {
					throw EF.ArgumentNullException("frameId");
				}

				if (dataLength > 0 && buf == null) {
					throw EF.ArgumentNullException("buf");
				}

				this.m_FrameId      = frameId;
				this.m_HeaderSize   = headerSize;
				this.m_Encrypted    = encrypted;
				this.m_Compressed   = compressed;
				this.m_ByteBuffer   = buf;
				this.m_DataStart    = dataStart;
				this.m_DataLength   = dataLength;
			}

			/// <summary>
			/// At most 500 bytes are read, so longer frame text is cut short; the buffer is left at
			/// the next frame header either way.
			/// </summary>
			public byte[] GetData() {
				// With a DataLength of 800, 500 bytes are read and the position is then set to
				// DataStart + 800.
				int bufferLength = this.DataLength;
				if (bufferLength == 0) {
					return new byte[0];
				}
				if (bufferLength > 500) {
					bufferLength = 500;
				}
				byte[] ret       = new byte[bufferLength];
				// Seeking to DataStart first is needed because the reader has already moved bb
				// past the data.
				m_ByteBuffer.Seek(this.DataStart, SeekOrigin.Begin);
				m_ByteBuffer.Read(ret, 0, ret.Length);
				m_ByteBuffer.Seek(this.DataStart + this.DataLength, SeekOrigin.Begin);
				return ret;
			}

		}

		/// <summary>
		/// フレーム ヘッダの読み方のインタフェースを定義した内部クラス
		/// </summary>
		private class FrameReaderV2_2 : IFrameReader {
			/// <summary>
			/// Reused on every call; the header is a 3-character ID and a 3-byte big-endian size.
			/// </summary>
			private byte[] buffer = new byte[6];

			public Frame GetFrame(ByteBuffer byteBuffer) {
				if (byteBuffer.Read(buffer, 0, buffer.Length) < buffer.Length) {
					// 予想外
					return Frame.Empty;
				}
				string frameid = tagEncoding.GetString(buffer, 0, 3);
				if (!reFrameId.IsMatch(frameid)) {
					// またはみ出したか?
					return Frame.Empty;
				}

				int sz = GetSize8_3(buffer, 3);
				// DataStart is bb's position just after the header.
				Frame ret = new Frame(frameid, buffer.Length, false, false, byteBuffer, byteBuffer.Position, sz);
				// Stepping over the data leaves bb at the next frame header.
				byteBuffer.Seek(sz, System.IO.SeekOrigin.Current);
				return ret;

			}
		}

		/// <summary>
		/// フレーム ヘッダの読み方のインタフェースを定義した内部クラス
		/// </summary>
		private class FrameReaderV2_3 : IFrameReader {
			/// <summary>
			/// In byte 9 of this header, bit 0x80 marks compression and 0x40 encryption.
			/// </summary>
			private byte[] buffer = new byte[10];

			public Frame GetFrame(ByteBuffer byteBuffer) {
				if (byteBuffer.Read(buffer, 0, buffer.Length) < buffer.Length) {
					// 予想外
					return Frame.Empty;
				}
				string frameid = tagEncoding.GetString(buffer, 0, 4);
				if (!reFrameId.IsMatch(frameid)) {
					// またはみ出したか?
					return Frame.Empty;
				}

				int sz = GetSize8_4(buffer, 4);
				Frame ret = new Frame(frameid, buffer.Length, (buffer[9] & 0x40) != 0, (buffer[9] & 0x80) != 0, byteBuffer, byteBuffer.Position, sz);
				byteBuffer.Seek(sz, SeekOrigin.Current);
				return ret;
			}
		}

		/// <summary>
		/// フレーム ヘッダの読み方のインタフェースを定義した内部クラス
		/// </summary>
		private class FrameReaderV2_4 : IFrameReader {
			private byte[] buffer = new byte[10];

			public Frame GetFrame(ByteBuffer byteBuffer) {
				if (byteBuffer.Read(buffer, 0, buffer.Length) < buffer.Length) {
					// 予想外
					return Frame.Empty;
				}
				string frameid = tagEncoding.GetString(buffer, 0, 4);
				if (!reFrameId.IsMatch(frameid)) {
					// ビットコラプションの検出又はみ出したか?
					return Frame.Empty;
				}

				// In v2.4 the frame size is synchsafe, and byte 9 uses 0x08 for compression and
				// 0x04 for encryption.
				int sz = GetSize7_4(buffer, 4);
				Frame ret = new Frame(frameid, buffer.Length, (buffer[9] & 0x04) != 0, (buffer[9] & 0x08) != 0, byteBuffer, byteBuffer.Position, sz);
				byteBuffer.Seek(sz, SeekOrigin.Current);
				return ret;
			}
		}
	}
}
