/*
 * Builds test MP3 files made of an ID3v2.3 tag with six text frames, a given number of 417-byte
 * MPEG frames with random bodies, and a 128-byte ID3v1 tag. The same seed gives the same frame
 * bytes.
 */
using System;
using System.IO;
using System.Text;

namespace Kki.Tests
{
	/// <summary>Writes small MP3 files for the tests: ID3v2.3 and ID3v1 tags around MPEG-1 layer III frames.</summary>
	static class TestMp3
	{
		public static string Write(string path, string title, string artist, string album, int frames, int seed)
		{
			using (FileStream fs = new FileStream(path, FileMode.Create))
			{
				MemoryStream tag = new MemoryStream();
				Frame(tag, "TIT2", title);
				Frame(tag, "TPE1", artist);
				Frame(tag, "TALB", album);
				Frame(tag, "TCON", "(17)Rock");
				Frame(tag, "TRCK", "7");
				Frame(tag, "TYER", "2004");
				int size = (int)tag.Length;
				fs.Write(Encoding.ASCII.GetBytes("ID3"), 0, 3);
				// The tag size is split into four 7-bit groups, as ID3v2 requires: a size of 300
				// is written as 0, 0, 2, 44.
				fs.Write(new byte[] { 3, 0, 0, (byte)(size >> 21 & 0x7F), (byte)(size >> 14 & 0x7F), (byte)(size >> 7 & 0x7F), (byte)(size & 0x7F) }, 0, 7);
				tag.WriteTo(fs);
				// 128 kbps, 44.1 kHz, stereo: 417 bytes a frame
				Random random = new Random(seed);
				for (int i = 0; i < frames; i++)
				{
					byte[] frame = new byte[417];
					random.NextBytes(frame);
					// Writing the header after NextBytes keeps each frame valid whatever the seed.
					frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x00;
					fs.Write(frame, 0, frame.Length);
				}
				byte[] v1 = new byte[128];
				Encoding.ASCII.GetBytes("TAG").CopyTo(v1, 0);
				Encoding.ASCII.GetBytes(title).CopyTo(v1, 3);
				Encoding.ASCII.GetBytes("1999").CopyTo(v1, 93);
				// Byte 126 holds the ID3v1.1 track number and byte 127 the genre; byte 125 stays
				// zero.
				v1[126] = 3;
				v1[127] = 17;
				fs.Write(v1, 0, v1.Length);
			}
			return path;
		}

		static void Frame(MemoryStream st, string id, string text)
		{
			byte[] data = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
			st.Write(Encoding.ASCII.GetBytes(id), 0, 4);
			// The size counts one byte more than the text for the encoding byte, the last of the
			// seven written next, where 0 means ISO-8859-1; the two bytes before it are flags.
			int size = data.Length + 1;
			st.Write(new byte[] { (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size, 0, 0, 0 }, 0, 7);
			st.Write(data, 0, data.Length);
		}
	}
}
