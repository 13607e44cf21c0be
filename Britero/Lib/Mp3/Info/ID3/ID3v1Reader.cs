/*
 * Reads the fixed 128-byte ID3v1 block at the end of the file and copies its fields into mp3info.
 * The block counts only if its first three bytes are "TAG". Each text field is cut at its first
 * NUL byte and then trimmed. HasID3v1Tag is cleared on entry and set to true only after every
 * field has been assigned, so any early return leaves it false.
 */
using System;
using System.IO;
using System.Text;

namespace Britero.Lib.Mp3.Info.ID3 {
	/// <summary>
	/// ID3v1のタグを読み取るためのクラスです。
	/// </summary>
	public class ID3v1Reader {
		/// <summary>
		/// Files shorter than one block cannot hold a tag and are skipped before any seek.
		/// </summary>
		private const int    ID3v1TAGLEN            = 128;
		private const string ID3v1TAG               = "TAG";
		private const int    ID3v1TITLEOFS          = 3;
		private const int    ID3v1TITLELEN          = 30;
		private const int    ID3v1ARTISTOFS         = 33;
		private const int    ID3v1ARTISTLEN         = 30;
		private const int    ID3v1ALBUMOFS          = 63;
		private const int    ID3v1ALBUMLEN          = 30;
		private const int    ID3v1YEAROFS           = 93;
		private const int    ID3v1YEARLEN           = 4;
		private const int    ID3v1COMMENTOFS        = 97;
		private const int    ID3v1COMMENTLEN        = 28;
		/// <summary>
		/// When the byte here is zero, the next byte holds a track number and the comment field is
		/// limited to 28 bytes; otherwise (ID3v1.0) the comment has all 30.
		/// </summary>
		private const int    ID3v1TRACKNUMBERZERO   = 125;
		private const int    ID3v1TRACKNUMBEROFS    = 126;
		private const int    ID3v1GENREOFS          = 127;

		/// <summary>
		/// ID3v1 タグを取得します。ただし、ID3v1 タグが無い場合には例外の送出、戻り値でのお知らせ
		/// 何れも行いません。ID3v1 タグの存在は Mp3Info の HasID3v1Tag で確認して下さい。
		/// </summary>
		/// <param name="mp3info">情報を取得する Mp3Info オブジェクト</param>
		/// <param name="fst">ファイルアクセスをするストリーム</param>
		/// <param name="encoding">ID3v1 で UTF-8 を指定することは出来ないので、エンコード表現を渡します。</param>
		internal static void Get(Mp3Info mp3info, System.IO.FileStream fst, System.Text.Encoding encoding) {
			mp3info.HasID3v1Tag = false;
			if (fst.Length < ID3v1TAGLEN) {
				return;
			}

			byte[] tag_buf = new byte[ID3v1TAGLEN];
			// The seek is relative to the end, so the buffer receives the file's last 128 bytes;
			// on return the stream position is at the end of the file.
			fst.Seek(- ID3v1TAGLEN, System.IO.SeekOrigin.End);
			fst.Read(tag_buf, 0, ID3v1TAGLEN);

			// The marker is compared as ASCII whatever encoding the caller passed; the text fields
			// use that encoding instead.
			if (Encoding.ASCII.GetString(tag_buf, 0, ID3v1TAG.Length) != ID3v1TAG) {
				return;
			}
			mp3info.Id3Title = RemoveByteZero(encoding.GetString(tag_buf, ID3v1TITLEOFS, ID3v1TITLELEN)).Trim();
			mp3info.Id3Artist = RemoveByteZero(encoding.GetString(tag_buf, ID3v1ARTISTOFS, ID3v1ARTISTLEN)).Trim();
			mp3info.Id3Album = RemoveByteZero(encoding.GetString(tag_buf, ID3v1ALBUMOFS, ID3v1ALBUMLEN)).Trim();
			mp3info.Id3Year = 0;
			try {
				// int.Parse throws on empty or non-digit text such as "19xx", and the empty catch
				// then leaves the year at 0.
				mp3info.Id3Year = int.Parse(RemoveByteZero(encoding.GetString(tag_buf, ID3v1YEAROFS, ID3v1YEARLEN)).Trim());
			}
			catch (Exception) {}
			// When byte 125 is non-zero the comment spans 30 bytes, 97 through 126, and no track
			// number is read.
			mp3info.Id3Comment = RemoveByteZero(encoding.GetString(tag_buf, ID3v1COMMENTOFS,
				tag_buf[ID3v1TRACKNUMBERZERO] == 0 ? ID3v1COMMENTLEN : ID3v1COMMENTLEN + 2)).Trim();
			mp3info.Id3TrackNumber = 0;
			if (tag_buf[ID3v1TRACKNUMBERZERO] == 0) {
				// The track is taken as the raw byte value, 0..255.
				mp3info.Id3TrackNumber = tag_buf[ID3v1TRACKNUMBEROFS];
			}
			// The genre byte is stored as is, with no lookup against a genre table.
			mp3info.Id3Genre = tag_buf[ID3v1GENREOFS];
			mp3info.HasID3v1Tag = true;
		}

		/// <summary>
		/// Cuts at the first NUL: "Abc\0\0" gives "Abc", a leading NUL gives "", and text with no
		/// NUL is returned unchanged.
		/// </summary>
		private static string RemoveByteZero(string str) {
			int i = str.IndexOf('\0');
			if (i == 0) {
				return "";
			}
			else if (i < 0) {
				return str;
			}
			else {
				return str.Substring(0, i);
			}
		}
	}
}
