/*
 * Reads files from TestMp3, and files built by hand, through Mp3Info.Get, checking tag fields,
 * MPEG header values and the ByteBuffer used for reading. Most expected numbers follow from
 * TestMp3's layout of 417-byte frames at 128 kbps and 44.1 kHz.
 */
using System.IO;
using System.Text;
using Britero.Lib.Mp3.Info;
using Britero.Lib.Mp3.Info.Mpeg;
using Britero.Lib.Mp3.Info.Util;
using NUnit.Framework;

namespace Kki.Tests
{
	public class Mp3InfoTest
	{
		[Test]
		public void ReadsTagsAndFrames()
		{
			string file = TestMp3.Write(Path.Combine(Path.GetTempPath(), "kki-info.mp3"), "Title", "Artist", "Album", 100, 1);
			IMp3Info info = Mp3Info.Get(file, Encoding.Default, null, true);
			Assert.AreEqual("Title", info.Id3Title);
			Assert.AreEqual("Artist", info.Id3Artist);
			Assert.AreEqual("Album", info.Id3Album);
			Assert.AreEqual(17, info.Id3Genre);
			Assert.AreEqual("Rock", info.Id3v2Genre);
			// The ID3v1 tag holds 1999 and the ID3v2 tag holds 2004, so the expected year shows
			// that the ID3v2 value is used.
			Assert.AreEqual(2004, info.Id3Year);
			Assert.AreEqual(7, info.Id3TrackNumber);
			Assert.AreEqual(MpegVersion.Mpeg1, info.MpegVersion);
			Assert.AreEqual(3, info.MpegLayer);
			Assert.AreEqual(128, info.MpegBitRate);
			Assert.AreEqual(44100f, info.MpegFrequency);
			Assert.AreEqual(100, info.MpegFrameCount);
			// Each MPEG-1 layer III frame holds 1152 samples: 100 × 1152 / 44100 ≈ 2.612 s.
			Assert.AreEqual(100 * 1152 / 44100.0, info.MpegSeconds, 0.001);
			Assert.IsFalse(info.UsesVBR);
			// Only the frames count as MPEG data, without either tag: 100 × 417 = 41700 bytes.
			Assert.AreEqual(100 * 417, info.GetMpegDataSize());
			// a frame over 500 bytes is cut short, and the frames after it are still read
			TestMp3.Write(file, "Title", new string('A', 600), "Album", 1, 1);
			info = Mp3Info.Get(file, Encoding.Default, null, true);
			Assert.AreEqual(new string('A', 499), info.Id3Artist);
			Assert.AreEqual("Album", info.Id3Album);
		}

		[Test]
		public void ByteBufferReadsWhatIsAskedFromWhereItSeeks()
		{
			string file = Path.Combine(Path.GetTempPath(), "kki-bytes.bin");
			File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4, 5 });
			using (FileStream fs = File.OpenRead(file))
			{
				ByteBuffer bb = new ByteBuffer(fs, 5);
				byte[] buf = new byte[4];
				Assert.AreEqual(2, bb.Read(buf, 0, 2));
				// A short read leaves the rest of the buffer as it was.
				Assert.AreEqual(new byte[] { 1, 2, 0, 0 }, buf);
				// seeking back past the start stops at the start
				bb.Seek(-10, SeekOrigin.End);
				Assert.AreEqual(4, bb.Read(buf, 0, 4));
				Assert.AreEqual(new byte[] { 1, 2, 3, 4 }, buf);
			}
		}

		[Test]
		public void VariableBitRateGivesTheAverageAndSkipsJunk()
		{
			string file = Path.Combine(Path.GetTempPath(), "kki-vbr.mp3");
			using (FileStream fs = new FileStream(file, FileMode.Create))
			{
				// A six-byte false sync comes first; the test expects 10 frames, so these bytes
				// must be skipped rather than counted.
				fs.Write(new byte[] { 0xFF, 0xFB, 0x00, 1, 2, 3 }, 0, 6);
				for (int i = 0; i < 10; i++)
				{
					// 128 kbps (417 bytes) and 64 kbps (208 bytes) frames in turn
					byte[] frame = new byte[i % 2 == 0 ? 417 : 208];
					// 0xC0 in the fourth header byte selects single-channel mode, which is read
					// back as MpegChannels.SingleChannel.
					frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = (byte)(i % 2 == 0 ? 0x90 : 0x50); frame[3] = 0xC0;
					fs.Write(frame, 0, frame.Length);
				}
			}
			IMp3Info info = Mp3Info.Get(file, Encoding.Default, null, true);
			Assert.AreEqual(10, info.MpegFrameCount);
			Assert.IsTrue(info.UsesVBR);
			// Five frames at 128 kbps and five at 64 kbps average to 96 kbps.
			Assert.AreEqual(96, info.MpegBitRate);
			Assert.AreEqual(MpegChannels.SingleChannel, info.MpegChannels);
			Assert.IsFalse(info.HasID3v1Tag || info.HasID3v2Tag);
		}

		[Test]
		public void FileWithoutFramesIsNotMp3()
		{
			string file = Path.Combine(Path.GetTempPath(), "kki-text.mp3");
			// The byte 'x' never forms the 0xFF sync byte, so the 5000 bytes contain no frame.
			File.WriteAllText(file, new string('x', 5000));
			Assert.Throws<NotMp3FormatException>(() => Mp3Info.Get(file, Encoding.Default, null, true));
		}
	}
}
