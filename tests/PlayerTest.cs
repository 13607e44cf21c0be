/*
 * Runs the external player and tag editor classes against a shell script that records each
 * argument it receives on its own line, and checks what those classes pass to it. Each test gets
 * its own temp folder, and Recorded waits for the record file to appear.
 */
using System;
using System.IO;
using System.Threading;
using Britero.Player;
using Britero.Player.External;
using NUnit.Framework;

namespace Kki.Tests
{
	public class PlayerTest
	{
		string dir, script, record;

		[SetUp]
		public void MakeScript()
		{
			dir = Path.Combine(Path.GetTempPath(), "kki-player-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			script = Path.Combine(dir, "player.sh");
			record = Path.Combine(dir, "args.txt");
			// The script writes to a .tmp file and then renames it, so the record appears only
			// when complete and is never read half-written; sleep keeps the process alive for a
			// second.
			File.WriteAllText(script, "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > " + record + ".tmp\nmv " + record + ".tmp " + record + "\nsleep 1\n");
			Chmod(script);
		}

		[TearDown]
		public void RemoveScript()
		{
			Directory.Delete(dir, true);
		}

		static void Chmod(string file)
		{
			System.Diagnostics.Process.Start("chmod", "755 \"" + file + "\"").WaitForExit();
		}

		string[] Recorded()
		{
			// Waits up to 100 × 50 ms = 5 s; if no record appears, ReadAllLines throws and the
			// test fails.
			for (int i = 0; i < 100 && !File.Exists(record); i++)
				Thread.Sleep(50);
			return File.ReadAllLines(record);
		}

		[Test]
		public void SimplePlayerStartsProgramWithFiles()
		{
			// The play argument comes first, then each file as one argument, with its space kept.
			new SimplePlayer(script, false, "/play", "/add").PlayFiles(new string[] { "/music/a b.mp3", "/music/c.mp3" });
			CollectionAssert.AreEqual(new string[] { "/play", "/music/a b.mp3", "/music/c.mp3" }, Recorded());
		}

		[Test]
		public void SimplePlayerHandsOnM3uPlaylist()
		{
			new SimplePlayer(script, true, "/play", "/add").EnqueueFiles(new string[] { "/music/a.mp3", "/music/c.mp3" });
			string[] args = Recorded();
			Assert.AreEqual("/add", args[0]);
			// With the M3U option set, the second argument is a playlist file that lists the paths
			// one per line.
			CollectionAssert.AreEqual(new string[] { "/music/a.mp3", "/music/c.mp3" }, File.ReadAllLines(args[1]));
		}

		[Test]
		public void TagEditorStartsProgramWithFiles()
		{
			SimpleTagEditor editor = new SimpleTagEditor(script, false);
			Assert.IsTrue(editor.CanEditFilesTag);
			editor.EditFilesTag(new string[] { "/music/a.mp3" });
			CollectionAssert.AreEqual(new string[] { "/music/a.mp3" }, Recorded());
		}

		[Test]
		public void MissingProgramIsReported()
		{
			PlayerException e = Assert.Throws<PlayerException>(() =>
				new SimplePlayer(Path.Combine(dir, "none"), false, "", "").PlayFile("/music/a.mp3"));
			StringAssert.Contains("ファイルが見つかりません", e.Message);
		}

		[Test]
		public void AbsentPlayersReportPlayerException()
		{
			Assert.Throws<PlayerException>(() => new Winamp2(Path.Combine(dir, "winamp.exe")).Play());
			using (KbMPlayer kbm = new KbMPlayer())
				Assert.Throws<PlayerException>(() => kbm.Play());
		}
	}
}
