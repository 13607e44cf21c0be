/*
 * Tests XPodDb without any window: creating a database in an empty folder, disk sizes, writing and
 * rereading songs and playlists, backups, duplicate detection, removal and playlist naming. Each
 * test gets new iPod and music folders under the temp path, and Open creates or reads the database
 * there with index matching.
 */
using System;
using System.IO;
using NUnit.Framework;
using XPod.Core;

namespace Kki.Tests
{
	public class XPodDbTest
	{
		string home, music;

		[SetUp]
		public void MakeFolders()
		{
			home = Path.Combine(Path.GetTempPath(), "kki-ipod-" + Guid.NewGuid().ToString("N"));
			music = Path.Combine(Path.GetTempPath(), "kki-music-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			Directory.CreateDirectory(music);
		}

		[TearDown]
		public void RemoveFolders()
		{
			Directory.Delete(home, true);
			Directory.Delete(music, true);
		}

		XPodDb Open()
		{
			// With 2 here, four opens in EachOpenKeepsTheConfiguredBackups leave two backup files.
			XPodDb db = XPodDb.CreateDbFromXPod(home, new Id3V1SimpleGenreManager(), 2);
			db.SongFinderOptions = SongFinder.FindOptions.ByIndex;
			db.Open();
			return db;
		}

		string Mp3(string name, int seed)
		{
			return TestMp3.Write(Path.Combine(music, name + ".mp3"), name, "Artist", "Album", 20, seed);
		}

		[Test]
		public void CreateOnEmptyFolder()
		{
			XPodDb db = Open();
			Assert.IsTrue(File.Exists(Path.Combine(home, "iPod_Control/iTunes/iTunesDB")));
			Assert.IsTrue(Directory.Exists(Path.Combine(home, "iPod_Control/Music/F19")));
			Assert.IsTrue(Directory.Exists(db.TrashPath));
			Assert.AreEqual(0, db.Songs.Count);
			db.Close();
		}

		[Test]
		public void DiskSizesComeFromTheFolderDisk()
		{
			XPodDb db = Open();
			// GNU stat -f prints the total blocks, free blocks and block size of the file system
			// that holds home, and the expected sizes are their products.
			System.Diagnostics.Process stat = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("stat", "-f -c \"%b %f %S\" " + home) { UseShellExecute = false, RedirectStandardOutput = true });
			string[] f = stat.StandardOutput.ReadToEnd().Trim().Split(' ');
			long blockSize = long.Parse(f[2]);
			Assert.AreEqual(long.Parse(f[0]) * blockSize, db.GetDiskSize());
			// Free space can change while the test runs, so a difference of up to 64 MiB is
			// allowed.
			Assert.AreEqual(long.Parse(f[1]) * blockSize, db.GetDiskFreeSpace(), 64 * 1024 * 1024);
			db.Close();
		}

		[Test]
		public void SongsAndPlayListsSurviveWriteAndReload()
		{
			XPodDb db = Open();
			Song song = db.Songs.AddNewSong(Mp3("One", 1));
			db.Songs.AddNewSong(Mp3("Two", 2));
			StringAssert.StartsWith(Path.Combine(home, "iPod_Control/Music/F"), song.IPodFilenameFullPath);
			Assert.IsTrue(File.Exists(song.IPodFilenameFullPath));
			PlayList list = db.PlayLists.Add("Favourites");
			list.Songs.Add(song.CreateReference());
			DateTime date = song.FileDate;
			db.Write();
			db.Close();

			XPodDb again = Open();
			Assert.AreEqual(2, again.Songs.Count);
			// The test does not rely on song order after a reload and picks the song by title.
			Song read = again.Songs[0].Title == "One" ? again.Songs[0] : again.Songs[1];
			Assert.AreEqual("Artist", read.Artist);
			Assert.AreEqual("Album", read.Album);
			Assert.AreEqual(7, read.TrackNumber);
			Assert.AreEqual(128, read.BitRate);
			// The sortable format compares the dates to the second.
			Assert.AreEqual(date.ToString("s"), read.FileDate.ToString("s"));
			Assert.IsTrue(File.Exists(read.IPodFilenameFullPath));
			int index = again.PlayLists.IndexOf("Favourites");
			Assert.GreaterOrEqual(index, 0);
			Assert.AreEqual(1, again.PlayLists[index].Songs.Count);
			// The playlist entry must resolve to the same Song object the library holds.
			Assert.AreSame(read, again.PlayLists[index].Songs[0].Referent);
			again.Close();
		}

		[Test]
		public void EachOpenKeepsTheConfiguredBackups()
		{
			for (int i = 0; i < 4; i++)
				Open().Close();
			string[] backups = Directory.GetFiles(Path.Combine(home, "iPod_Control/iTunes"), "iTunesDB.*.bak");
			Assert.AreEqual(2, backups.Length);
		}

		[Test]
		public void SameFileTwiceFindsFirstSong()
		{
			XPodDb db = Open();
			string file = Mp3("One", 1);
			Song first = db.Songs.AddNewSong(file);
			// Adding the same file again returns the existing song, and the count stays at 1.
			Assert.AreSame(first, db.Songs.AddNewSong(file));
			Assert.AreEqual(1, db.Songs.Count);
			// a song file cut short on the iPod no longer matches its MPEG data
			db.SongFinderOptions = SongFinder.FindOptions.MpegData;
			using (FileStream fs = new FileStream(first.IPodFilenameFullPath, FileMode.Open))
				fs.SetLength(fs.Length / 2);
			// With MpegData matching, the halved copy no longer matches, so the same file makes a
			// new song.
			Assert.AreNotSame(first, db.Songs.AddNewSong(file));
			db.Close();
		}

		[Test]
		public void RemoveDeletesOrMovesToTrash()
		{
			XPodDb db = Open();
			Song kept = db.Songs.AddNewSong(Mp3("One", 1));
			Song gone = db.Songs.AddNewSong(Mp3("Two", 2));
			// With DontDeleteFiles set, the file is moved into TrashPath; without it the file is
			// deleted and the trash still holds only one.
			db.DontDeleteFiles = true;
			db.Songs.Remove(kept);
			Assert.IsFalse(File.Exists(kept.IPodFilenameFullPath));
			Assert.AreEqual(1, Directory.GetFiles(db.TrashPath).Length);
			db.DontDeleteFiles = false;
			db.Songs.Remove(gone);
			Assert.IsFalse(File.Exists(gone.IPodFilenameFullPath));
			Assert.AreEqual(1, Directory.GetFiles(db.TrashPath).Length);
			Assert.AreEqual(0, db.Songs.Count);
			db.Close();
		}

		[Test]
		public void RenameToExistingPlayListIsRefused()
		{
			XPodDb db = Open();
			db.PlayLists.Add("Rock");
			PlayList other = db.PlayLists.Add("Jazz");
			// A name that differs only in case is refused, and the old name stays.
			Assert.Throws<XPodInvalidOperationException>(() => other.Name = "ROCK");
			Assert.AreEqual("Jazz", other.Name);
			db.Close();
		}
	}
}
