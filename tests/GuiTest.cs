/*
 * Drives the main window and its helper windows against a throwaway iPod folder, checking both
 * what the controls show and the database and files behind them. Start gives each test a new
 * folder and an empty database, then opens it through MainForm.ProcessCommand, so every test
 * begins with no songs. Tests find controls with Find, Item and Node, which search the control,
 * menu and tree hierarchies, and they click menu items directly instead of sending input. Settings
 * go through the shared INI.Instance, of which Start sets only two values, and Stop closes every
 * open window before deleting the folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Britero.Lib;
using NUnit.Framework;
using XPod.Core;
using XPod.GUI;
using XPod.GUI.Lib;

namespace Kki.Tests
{
	/// <summary>The program's windows, driven through their menus and the classes behind them.</summary>
	[Apartment(ApartmentState.STA), Timeout(120000)]
	public class GuiTest
	{
		/// <summary>
		/// home is the iPod folder and music holds the source MP3 files inside it, so deleting home
		/// in Stop removes both.
		/// </summary>
		string home, music;
		MainForm form;

		[SetUp]
		public void Start()
		{
			// A new GUID for each run keeps runs from sharing a folder.
			home = Path.Combine(Path.GetTempPath(), "kki-gui-" + Guid.NewGuid().ToString("N"));
			music = Path.Combine(home, "music");
			Directory.CreateDirectory(music);
			// Opening and closing the new database once writes its files, so the later Open
			// command finds a database that already exists.
			XPodDb db = XPodDb.CreateDbFromXPod(home, new Id3V1SimpleGenreManager(), 1);
			db.Open();
			db.Close();
			// With DontDeleteFiles set, removed songs go to the trash folder, which
			// SongsAreAddedRemovedDeletedAndRescanned counts.
			INI.Instance.DontDeleteFiles = true;
			INI.Instance.SongFindOptions = SongFinder.FindOptions.ByIndex;
			form = new MainForm();
			form.Show();
			// Opening home connects the window to the database, which the tests then reach through
			// form.XPodDb.
			form.ProcessCommand(new ArgCommand.Open(home));
		}

		[TearDown]
		public void Stop()
		{
			// Closing a form takes it out of Application.OpenForms, and the loop walks that
			// collection through IterIsolate; windows a test left open, such as ImportForm, are
			// closed here before the folder is deleted.
			foreach (Form f in new Britero.Lib.Collections.Iter.IterIsolate(Application.OpenForms))
				f.Close();
			Directory.Delete(home, true);
		}

		/// <summary>
		/// Each title becomes its own file name, so two calls with one title write the same file;
		/// the seed fills the frames with different bytes.
		/// </summary>
		string Mp3(string title, int seed)
		{
			return TestMp3.Write(Path.Combine(music, title + ".mp3"), title, "Artist", "Album", 10, seed);
		}

		/// <summary>
		/// Searches depth first: a child is returned if it is a T, otherwise its children are
		/// searched before its next sibling. The result is null when no control of that type
		/// exists.
		/// </summary>
		static T Find<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T found = c as T ?? Find<T>(c);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Matches by prefix, checking each item before its submenu and that submenu before the
		/// next item, and returns null when nothing matches.
		/// </summary>
		static MenuItem Item(Menu menu, string text)
		{
			foreach (MenuItem m in menu.MenuItems)
			{
				MenuItem found = m.Text.StartsWith(text) ? m : Item(m, text);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Looks only at the grandchildren of the tree root, such as playlists under the first
		/// branch, and then at the root itself; it never returns a first-level branch.
		/// </summary>
		TreeNode Node(string text)
		{
			PlayListView tree = Find<PlayListView>(form);
			TreeNode root = tree.Nodes[0];
			foreach (TreeNode n in root.Nodes)
				foreach (TreeNode child in n.Nodes)
					if (child.Text.StartsWith(text))
						return child;
			return root.Text.StartsWith(text) ? root : null;
		}

		[Test]
		public void StartShowsTheIPodAndWritesSettings()
		{
			Assert.IsTrue(form.IPodConnected);
			// xpod.ini sits next to the test assembly, so every test in the run shares this one
			// file.
			Assert.IsTrue(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xpod.ini")));
			// The root label starts with the song count, 0 here, and ends with the free-space
			// label.
			TreeNode root = Find<PlayListView>(form).Nodes[0];
			StringAssert.StartsWith("iPod (0)", root.Text);
			StringAssert.EndsWith("空き", root.Text);
			Assert.AreEqual("プレイリスト", root.Nodes[0].Text);
			StringAssert.StartsWith("ブラウズ", root.Nodes[1].Text);
			Assert.AreEqual(3, root.Nodes[1].Nodes.Count);
			string args = Path.Combine(home, "args.txt");
			File.WriteAllLines(args, new string[] { "-ipodhome", home, "/add", "a.mp3" });
			// An argument written as @path is replaced by the lines of that file, one argument per
			// line.
			CollectionAssert.AreEqual(new string[] { "-ipodhome", home, "/add", "a.mp3" }, ArgReader.Read(new string[] { "@" + args }));
		}

		[Test]
		public void AddAndImportCommandsRunInTheWindow()
		{
			// Measuring the iTunesDB size first shows that adding songs rewrote the database file
			// without an explicit write.
			long before = new FileInfo(Path.Combine(home, "iPod_Control/iTunes/iTunesDB")).Length;
			form.ProcessCommand(new ArgCommand.Add(new string[] { Mp3("One", 1), Mp3("Two", 2) }));
			Assert.AreEqual(2, form.XPodDb.Songs.Count);
			// The song is copied into the iPod folder, and IPodFilenameFullPath points to that
			// copy, not to the source.
			Assert.IsTrue(File.Exists(form.XPodDb.Songs[0].IPodFilenameFullPath));
			Assert.Greater(new FileInfo(Path.Combine(home, "iPod_Control/iTunes/iTunesDB")).Length, before);
			string list = Path.Combine(home, "list.m3u");
			Mp3("Three", 3);
			// The entry is a relative path, and the import window finds exactly one file, so the
			// path is resolved against the list's own folder, home.
			File.WriteAllLines(list, new string[] { "#EXTM3U", "music/Three.mp3" });
			form.ProcessCommand(new ArgCommand.Import(new string[] { list }));
			// The import command opens a window that stays open; the test finds it by form name,
			// and Stop closes it.
			Form import = Application.OpenForms["ImportForm"];
			ListView files = Find<ListView>(import);
			Assert.AreEqual(1, files.Items.Count);
			Assert.AreEqual("Three", files.Items[0].SubItems[3].Text);
			// Transferring from the import window adds the song to the open database, taking the
			// count from 2 to 3.
			Item(import.Menu, "iPod へ転送").PerformClick();
			Assert.AreEqual(3, form.XPodDb.Songs.Count);
		}

		[Test]
		public void IPodMenuWritesDisconnectsAndKeepsTheBounds()
		{
			form.ProcessCommand(new ArgCommand.Add(new string[] { Mp3("One", 1) }));
			// The write comes before Close so that the song is on disk when a second database
			// object reads the same folder.
			Item(form.Menu, "変更を書き込み").PerformClick();
			form.ProcessCommand(new ArgCommand.Close());
			Assert.IsFalse(form.IPodConnected);
			XPodDb db = XPodDb.CreateDbFromXPod(home, new Id3V1SimpleGenreManager(), 1);
			db.Open();
			Assert.AreEqual(1, db.Songs.Count);
			db.Close();
			// The saved width is the client width: the test sets ClientSize to 640 and reads 640
			// back after closing the form stores it.
			form.ClientSize = new System.Drawing.Size(640, 480);
			form.Close();
			Assert.AreEqual(640, INI.Instance.Window["width"].GetInt32(0));
		}

		[Test]
		public void PlayListsAreMadeRenamedDeletedAndListed()
		{
			form.ProcessCommand(new ArgCommand.Add(new string[] { Mp3("One", 1) }));
			// The first subfolder is the playlist branch; made ends as Jazz, the second list
			// added.
			FolderInfo lists = form.IPodFolderInfo.GetSubFolders()[0];
			FolderInfo made;
			lists.Add("Rock", out made);
			lists.Add("Jazz", out made);
			// ROCK differs from Rock only in case and is refused, so playlist names are compared
			// without regard to case.
			Assert.Throws<XPodInvalidOperationException>(() => made.Rename("ROCK"));
			made.Rename("Blues");
			// After the rename the lists are Blues and Rock, with Rock at index 1 behind Blues;
			// deleting Blues leaves one list.
			Assert.AreEqual(1, form.XPodDb.PlayLists.IndexOf("Rock"));
			made.Delete();
			Assert.AreEqual(1, form.XPodDb.PlayLists.Count);
			form.ProcessCommand(new ArgCommand.Open(home));
			PlayListView tree = Find<PlayListView>(form);
			tree.SelectedNode = tree.Nodes[0];
			// Selecting the root lists every song, one here, while the empty Rock playlist lists
			// none.
			Assert.AreEqual(1, Find<SongView>(form).Items.Count);
			tree.SelectedNode = Node("Rock");
			Assert.AreEqual(0, Find<SongView>(form).Items.Count);
			// another database replaces the tree
			string other = Path.Combine(home, "other");
			Directory.CreateDirectory(other);
			XPodDb db = XPodDb.CreateDbFromXPod(other, new Id3V1SimpleGenreManager(), 1);
			db.Open();
			// Setting XPodDb on the tree replaces its nodes with those of the new, empty database.
			tree.XPodDb = db;
			StringAssert.StartsWith("iPod (0)", tree.Nodes[0].Text);
			db.Close();
		}

		[Test]
		public void LongSongListLeavesNoBusyCursor()
		{
			// 101 one-frame songs keep file writes short while giving a list of more than a
			// hundred entries.
			string[] files = new string[101];
			for (int i = 0; i < files.Length; i++)
				files[i] = TestMp3.Write(Path.Combine(music, i + ".mp3"), "T" + i, "Artist", "Album", 1, i);
			form.ProcessCommand(new ArgCommand.Add(files));
			Find<PlayListView>(form).SelectedNode = Find<PlayListView>(form).Nodes[0];
			SongView songs = Find<SongView>(form);
			Assert.AreEqual(101, songs.Items.Count);
			Assert.AreEqual(Cursors.Default, songs.Cursor);
		}

		[Test]
		public void ChangedSongFileIsShownAndWritten()
		{
			string one = Mp3("One", 1);
			// An hour-old write time on the source lets the rewrite below stand out as a change.
			File.SetLastWriteTime(one, DateTime.Now.AddHours(-1));
			form.ProcessCommand(new ArgCommand.Add(new string[] { one }));
			PlayListView tree = Find<PlayListView>(form);
			tree.SelectedNode = tree.Nodes[0];
			SongView songs = Find<SongView>(form);
			// the settings keep watching off; the database offers it
			form.XPodDb.WatchSongFiles = true;
			// With this flag on, touching a control from another thread throws, so the test fails
			// unless the watcher's updates reach the window on its own thread; the finally resets
			// this global flag for the other tests.
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				TestMp3.Write(form.XPodDb.Songs[0].IPodFilenameFullPath, "Changed", "Artist", "Album", 10, 1);
				// Polls for up to 100 × 50 ms = 5 s, pumping messages so that updates posted to
				// the UI thread can run.
				for (int i = 0; i < 100 && songs.Items[0].Text != "Changed"; i++)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				Assert.AreEqual("Changed", songs.Items[0].Text);
				Assert.IsTrue(form.XPodDb.Saved);
			}
			finally
			{
				Control.CheckForIllegalCrossThreadCalls = false;
			}
		}

		[Test]
		public void SongsAreAddedRemovedDeletedAndRescanned()
		{
			// The playlist is written and the database reopened so that the tree has a Mix node to
			// select.
			form.XPodDb.PlayLists.Add("Mix");
			form.XPodDb.Write();
			form.ProcessCommand(new ArgCommand.Open(home));
			PlayListView tree = Find<PlayListView>(form);
			tree.SelectedNode = Node("Mix");
			// Mix is the only playlist, so PlayLists[0] is Mix, and all three files go into it.
			tree.AddFiles(new string[] { Mp3("One", 1), Mp3("Two", 2), Mp3("Three", 3) });
			Assert.AreEqual(3, form.XPodDb.PlayLists[0].Songs.Count);
			SongView songs = Find<SongView>(form);
			// The unlinker takes the first song out of the playlist only: Mix drops to 2 while the
			// library keeps 3.
			songs.FolderInfo.GetSongUnlinker(new SongInfo[] { songs.GetSongInfo(songs.Items[0]) }).DoProcess();
			Assert.AreEqual(2, form.XPodDb.PlayLists[0].Songs.Count);
			Assert.AreEqual(3, form.XPodDb.Songs.Count);
			tree.SelectedNode = tree.Nodes[0];
			songs.Items[0].Selected = true;
			Item(form.Menu, "コピー").PerformClick();
			tree.SelectedNode = Node("Mix");
			// The paste item's Enabled state is set when the menu pops up, so OnPopup is called by
			// reflection instead of showing the menu.
			typeof(ContextMenu).GetMethod("OnPopup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(songs.ContextMenu, new object[] { EventArgs.Empty });
			MenuItem paste = Item(songs.ContextMenu, "貼り付け");
			Assert.IsTrue(paste.Enabled);
			paste.PerformClick();
			Assert.AreEqual(3, form.XPodDb.PlayLists[0].Songs.Count);
			// closing clears this program's data from the clipboard, also when no copy of it is kept
			MyClipboard.ClearIfMine();
			// A new DataObjectEx marks the clipboard as this program's; ClearIfMine must clear it
			// even though no copy is held.
			Clipboard.SetDataObject(new DataObjectEx().GetDataObject());
			MyClipboard.ClearIfMine();
			Assert.IsFalse(new DataObjectEx(Clipboard.GetDataObject()).Mine);
			IProcessing deleter = form.IPodFolderInfo.GetSongDeleter(form.IPodFolderInfo.GetSongs());
			// Cancelling at position 1 ends the run after the first song: 3 songs become 2, and
			// because Start set DontDeleteFiles, the one deleted file goes to the trash.
			deleter.Process += delegate(object sender, ProcessEventArgs e) { e.Cancel = e.Position == 1; };
			deleter.DoProcess();
			Assert.AreEqual(2, form.XPodDb.Songs.Count);
			Assert.AreEqual(1, Directory.GetFiles(form.XPodDb.TrashPath).Length);
			string changed = form.XPodDb.Songs[0].IPodFilenameFullPath;
			// The song file is replaced by one tagged Other and dated an hour ahead, so the next
			// Open reads the file again.
			File.Copy(Mp3("Other", 9), changed, true);
			File.SetLastWriteTime(changed, DateTime.Now.AddHours(1));
			form.ProcessCommand(new ArgCommand.Open(home));
			CollectionAssert.Contains(new string[] { form.XPodDb.Songs[0].Title, form.XPodDb.Songs[1].Title }, "Other");
		}

		[Test]
		public void SettingsLoadSaveAndReachTheDatabase()
		{
			// These values differ from Start's, so the test can see the settings window pass them
			// to the database when accepted.
			INI.Instance.DontDeleteFiles = false;
			INI.Instance.SongFindOptions = SongFinder.FindOptions.Title | SongFinder.FindOptions.MpegData;
			FormSetting settings = new FormSetting();
			settings.XPodDb = form.XPodDb;
			settings.Show();
			settings.SetPage(FormSetting.Page.Import);
			Assert.AreEqual("インポート", Find<TabControl>(settings).SelectedTab.Text);
			settings.SetPage(FormSetting.Page.Browse);
			Assert.AreEqual("ブラウズ", Find<TabControl>(settings).SelectedTab.Text);
			((Button)settings.AcceptButton).PerformClick();
			Assert.IsFalse(form.XPodDb.DontDeleteFiles);
			Assert.AreEqual(SongFinder.FindOptions.Title | SongFinder.FindOptions.MpegData, form.XPodDb.SongFinderOptions);
			// Accepting copies the settings to the attached database and saves xpod.ini, where the
			// combined flags are stored as the integer 96.
			StringAssert.Contains("songFindOptions=96", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xpod.ini")));
		}

		[Test]
		public void OtherPlayerPlaysTheSelectedSongs()
		{
			string script = Path.Combine(home, "player.sh"), record = Path.Combine(home, "played.txt");
			// The script writes its arguments to played.txt and stays alive for a second; the
			// chmod call needs a Unix system.
			File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + record + "\nsleep 1\n");
			System.Diagnostics.Process.Start("chmod", "755 " + script).WaitForExit();
			INI.Instance.PlayerFactory.Type = INI.PlayerType.Other;
			INI.Instance.PlayerFactory.OtherPlayerPath = script;
			// Without an M3U playlist the song path goes on the command line, after /replace.
			INI.Instance.PlayerFactory.OtherPlayerUseM3uPlaylist = false;
			form.ProcessCommand(new ArgCommand.Add(new string[] { Mp3("One", 1) }));
			PlayListView tree = Find<PlayListView>(form);
			tree.SelectedNode = tree.Nodes[0];
			Find<SongView>(form).Items[0].Selected = true;
			Item(form.Menu, "再生アプリで再生").PerformClick();
			// Waits up to 5 s for the script to write its record.
			for (int i = 0; i < 100 && !File.Exists(record); i++)
				Thread.Sleep(50);
			Assert.AreEqual("/replace " + form.XPodDb.Songs[0].IPodFilenameFullPath, File.ReadAllText(record).Trim());
		}

		[Test]
		public void AboutShowsVersionAndAssemblies()
		{
			AboutForm about = new AboutForm();
			about.Show();
			Assert.AreEqual("バージョン情報", about.Text);
			StringAssert.Contains("kki  version: 1.0.0", about.Controls["LabelProductName"].Text);
			StringAssert.Contains("kki, Version=", about.Controls["TextBoxVersions"].Text);
			((Button)about.AcceptButton).PerformClick();
			Assert.IsFalse(about.Visible);
		}

		[Test]
		public void ExportWindowKeepsItsPath()
		{
			ExportForm export = new ExportForm();
			export.Show();
			export.Controls.Find("TextBoxExportPath", true)[0].Text = home;
			ComboBox.ObjectCollection variables = ((ComboBox)export.Controls.Find("ComboBoxVariables", true)[0]).Items;
			// Every pair of variable entries must differ in the text before the first space.
			for (int i = 0; i < variables.Count; i++)
				for (int j = 0; j < i; j++)
					Assert.AreNotEqual(variables[j].ToString().Split(' ')[0], variables[i].ToString().Split(' ')[0]);
			// Closing the window stores the typed path in INI.Instance.ExportPath.
			export.Close();
			Assert.AreEqual(home, INI.Instance.ExportPath);
		}
	}
}
