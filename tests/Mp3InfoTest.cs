using System.IO;
using System.Text;
using Britero.Lib.Mp3.Info;
using Britero.Lib.Mp3.Info.Mpeg;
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
			Assert.AreEqual(2004, info.Id3Year);
			Assert.AreEqual(7, info.Id3TrackNumber);
			Assert.AreEqual(MpegVersion.Mpeg1, info.MpegVersion);
			Assert.AreEqual(3, info.MpegLayer);
			Assert.AreEqual(128, info.MpegBitRate);
			Assert.AreEqual(44100f, info.MpegFrequency);
			Assert.AreEqual(100, info.MpegFrameCount);
			Assert.AreEqual(100 * 1152 / 44100.0, info.MpegSeconds, 0.001);
			Assert.IsFalse(info.UsesVBR);
			Assert.AreEqual(100 * 417, info.GetMpegDataSize());
		}

		[Test]
		public void FileWithoutFramesIsNotMp3()
		{
			string file = Path.Combine(Path.GetTempPath(), "kki-text.mp3");
			File.WriteAllText(file, new string('x', 5000));
			Assert.Throws<NotMp3FormatException>(() => Mp3Info.Get(file, Encoding.Default, null, true));
		}
	}
}
