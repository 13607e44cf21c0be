/*
 * Main window of an application that opens a music database on an iPod root directory (XPodDb),
 * shows its playlists in a tree and the songs of the selected folder in a list. Most menu items,
 * context-menu items and toolbar buttons are keys in a dictionary of small command objects. Each
 * command's Enabled and Checked values drive the controls' state when a menu pops up or the
 * toolbar refreshes, and its DoCommand runs on click. Commands from other processes arrive as SIPC
 * messages or DDE execute strings. A background CommandHandler thread queues them and marshals
 * each one in turn to ProcessCommand on the UI thread. StartForm runs once, on first activation:
 * it connects to the remembered iPod or asks for a folder, then runs any startup command. Database
 * song changes restart a one-shot timer whose handler redraws the song list and writes the
 * database.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Britero.Lib;
using Britero.Player;
using Britero.Player.External;
using Britero.Sipc;
using Britero.Sipc.Dde;
using WinUtil = Britero.Lib.WinUtil;
using XPod.Core;
using XPod.GUI.Ini;
using XPod.GUI.Lib;

namespace XPod.GUI
{
	/// <summary>
	/// アプリケーションのメインのフレームです。
	/// </summary>
	public class MainForm : System.Windows.Forms.Form, IImportTarget
	{
		#region define..

		#region DDE

		// DDE
		private static readonly string DDE_TOPIC = "system";

		#region CommandHandler

		/// <summary>
		/// コマンドの実行用のハンドラ
		/// </summary>
		private class CommandHandler
		{
			/// <summary>
			/// Form whose ProcessCommand runs every dequeued command; BeginInvoke and EndInvoke on
			/// it move that work onto the form's UI thread.
			/// </summary>
			private MainForm m_Target;
			/// <summary>
			/// Shared between Enqueue callers and the handler thread; every access happens inside
			/// lock(this), and the queue has no size limit.
			/// </summary>
			private Queue m_CommandQueue = new Queue();

			public CommandHandler(MainForm target)
			{
				// A handler without a form would have nowhere to run commands, so a null target is
				// rejected up front.
				if (target == null)
				{
					throw EF.ArgumentNullException("target");
				}

				m_Target = target;
			}


			/// <summary>
			/// スレッド開始
			/// </summary>
			public void Start()
			{
				// Start creates one consumer thread per call, so it is meant to run once;
				// StartForm calls it during the first activation.
				System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(Handler));
				// As a background thread it does not keep the process alive once the form has
				// closed.
				thread.IsBackground = true;
				thread.Start();

				// Polls every 10 ms so that Start returns only after the consumer thread is
				// running.
				while (!thread.IsAlive)
				{
					System.Threading.Thread.Sleep(10);
				}
			}

			/// <summary>
			/// コマンドをキューに入れます
			/// </summary>
			/// <param name="command"></param>
			public void Enqueue(ArgCommand command)
			{
				// Null commands are refused here, so the handler thread never receives one through
				// this path.
				if (command == null)
				{
					throw EF.ArgumentNullException("command");
				}

				// Monitor.Pulse is only legal while holding the monitor, so enqueueing and
				// signalling share one lock block; the pulse wakes the thread blocked in
				// Monitor.Wait in Handler.
				lock (this)
				{
					m_CommandQueue.Enqueue(command);
					System.Threading.Monitor.Pulse(this);
				}
			}

			/// <summary>
			/// Delegate shaped like ProcessCommand, so Control.BeginInvoke can carry the command as
			/// its single argument.
			/// </summary>
			private delegate void ProcessCommandDelegate(ArgCommand command);

			/// <summary>
			/// スレッドのハンドラ
			/// </summary>
			private void Handler()
			{
				// Built once and bound to the target form, then reused for every command.
				ProcessCommandDelegate dlg = new ProcessCommandDelegate(m_Target.ProcessCommand);

				// The loop has no exit; it ends only when the thread is aborted or the process
				// ends.
				while (true)
				{
					ArgCommand command = null;

					try
					{
						// wait until having command
						lock (this)
						{
							// The count is checked again after every wake-up, so the thread
							// dequeues only when an item is really present; Monitor.Wait releases
							// the lock while blocked, which lets Enqueue get in.
							while (m_CommandQueue.Count == 0)
							{
								System.Threading.Monitor.Wait(this);
							}

							// get command
							command = (ArgCommand)m_CommandQueue.Dequeue();
						}

                        // process command
                        // command should be processed in the other lloc
						if (command != null)
						{
                            // Holds the async handle from BeginInvoke, so EndInvoke below can wait
                            // on that same call.
                            IAsyncResult result = null;
                            
                            // The command lock is held only while the call is posted, not while it
                            // runs; ProcessCommand takes the command lock again on the UI thread.
                            using (XPodSipc.GetCommandLock())
                            {
                                result = m_Target.BeginInvoke(dlg, new object[] { command });
                            }


							// wait until command is finished.
							m_Target.EndInvoke(result);
						}

					}
					catch (System.Threading.ThreadAbortException)
					{
						// An abort is rethrown rather than reported, so it ends the loop instead
						// of being shown as an error.
						throw;
					}
					catch (Exception ex)
					{
						// Any other failure is reported and the loop goes on with the next queued
						// command.
						Common.Error(ex);
					}
				}
			}
		}

		#endregion

		#region DdeCommandProcessor

		/// <summary>
		/// Gathers the commands parsed from a single DDE execute string; MyDdeServer_Execute
		/// creates a fresh instance per request, so requests never share a list.
		/// </summary>
		private class DdeCommandProcessor
		{
			private MainForm m_Target;
			/// <summary>
			/// 親フォームを取得します。
			/// </summary>
			public MainForm Target { get { return m_Target; } }

			/// <summary>
			/// ArgCommand objects in the order the parser reported them.
			/// </summary>
			private ArrayList commandList = new ArrayList();

			public DdeCommandProcessor(MainForm f)
			{
				if (f == null)
				{
					throw EF.ArgumentNullException("f");
				}

				m_Target = f;
			}


			/// <summary>
			/// DdeCommandParser.Parse メソッドから使われるコールバック
			/// </summary>
			/// <param name="opcode">命令</param>
			/// <param name="args">引数</param>
			public void DdeAction(string opcode, string[] args)
			{
				// Callback handed to DdeCommandParser.Parse; it turns each opcode and its
				// arguments into an ArgCommand through ArgCommand.Get and appends it.
				commandList.Add(ArgCommand.Get(opcode, args));
			}

			/// <summary>
			/// コマンドを取得します。
			/// </summary>
			/// <returns></returns>
			public ArgCommand[] GetCommands()
			{
				// Returns a typed array copy of the collected commands; it is empty when the
				// parser reported nothing.
				return (ArgCommand[])commandList.ToArray(typeof(ArgCommand));
			}
		}

		#endregion

		#endregion

		#region CommandDictionary

		/// <summary>
		/// Maps a MenuItem or ToolBarButton to its IMenuCommand; several keys may point at the same
		/// command instance.
		/// </summary>
		private class CommandDictionary : System.Collections.DictionaryBase
		{
			public void Add(object key, IMenuCommand value)
			{
				if (key == null)
				{
					throw EF.ArgumentNullException("key");
				}
				if (value == null)
				{
					throw EF.ArgumentNullException("value");
				}
				// Add goes through the inner Hashtable, so a second Add with an existing key
				// throws; SetMenuCommands uses the indexer setter instead, which replaces entries.
				Dictionary.Add(key, value);
			}

			public IMenuCommand this[object key]
			{
				get
				{
					if (key == null)
					{
						throw EF.ArgumentNullException("key");
					}

					// A key never registered, such as a separator, yields null; MenuPopup,
					// UpdateToolbarState and DoMenuCommand all test for null before use.
					return (IMenuCommand)Dictionary[key];
				}

				set
				{
					if (key == null)
					{
						throw EF.ArgumentNullException("key");
					}
					if (value == null)
					{
						throw EF.ArgumentNullException("value");
					}

					// Assignment overwrites any earlier command for the same key rather than
					// failing.
					Dictionary[key] = value;
				}
			}
		}


		#endregion
	
		#region CommandBase

		/// <summary>
		/// Base of all menu commands: Enabled is true unless overridden, Checked is a plain stored
		/// flag unless overridden, and Target gives access to the form.
		/// </summary>
		private abstract class CommandBase : IMenuCommand
		{
			private MainForm m_Form;

			/// <summary>
			/// Run on the UI thread by DoMenuCommand, Play or Enqueue.
			/// </summary>
			public abstract void DoCommand();

			public virtual bool Enabled
			{
				get { return true; }
			}
			
			/// <summary>
			/// Backing value for Checked in commands that do not override it.
			/// </summary>
			private bool m_Checked = false;
			public virtual bool Checked
			{
				get { return m_Checked; }
				set { m_Checked = value; }
			}

			public CommandBase(MainForm target)
			{
				m_Form = target;
			}

			protected MainForm Target
			{
				get { return m_Form; }
			}
		}

		#endregion

		#region iPod Commands

		#region CommandIPodOpen

		/// <summary>
		/// No Enabled override, so connecting stays available while connected; OpenXPod closes the
		/// current database before opening another.
		/// </summary>
		private class CommandIPodOpen : CommandBase
		{
			public CommandIPodOpen(MainForm target) : base(target) {}
			public override void DoCommand()
			{
				Target.UiOpenXPod();
			}
		}

		#endregion

		#region CommandIPodSave

		private class CommandIPodSave : CommandBase
		{
			public CommandIPodSave(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// Writing makes sense only with an open database, so the command is disabled
					// while disconnected.
					return Target.IPodConnected;
				}
			}
			public override void DoCommand()
			{
				// WriteXPod itself also ignores the call when nothing is open.
				Target.WriteXPod();
			}
		}

		#endregion

		#region CommandIPodClose

		private class CommandIPodClose : CommandBase
		{
			public CommandIPodClose(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected;
				}
			}
			public override void DoCommand()
			{
				// UiCloseXPod asks for confirmation before closing.
				Target.UiCloseXPod();
			}
		}

		#endregion

		#region CommandIPodExit

		private class CommandIPodExit : CommandBase
		{
			public CommandIPodExit(MainForm target) : base(target) {}
			public override void DoCommand()
			{
				// Closing the form raises Closing, whose handler closes the database and saves the
				// window layout.
				Target.Close();
			}
		}

		#endregion

		#endregion

		#region PlayList Commands

		#region CommandPlayListNew

		private class CommandPlayListNew : CommandBase
		{
			public CommandPlayListNew(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// Needs the playlist root node as well as a connection, because the new item
					// is inserted under that node.
					return Target.IPodConnected && Target.PlayListView.PlayListsNode != null;
				}
			}
			public override void DoCommand()
			{
				// The new playlist always goes under PlayListsNode, whatever node is selected.
				Target.PlayListView.InsertItem(Target.PlayListView.PlayListsNode);
			}
		}

		#endregion

		#region CommandPlayListDelete

		private class CommandPlayListDelete : CommandBase
		{
			public CommandPlayListDelete(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.PlayListView.Deletable;
				}
			}
			public override void DoCommand()
			{
				// Acts on the tree's selected node; the view's Deletable flag decides whether that
				// node may be removed.
				Target.PlayListView.DeleteItem(Target.PlayListView.SelectedNode);
			}
		}

		#endregion

		#region CommandPlayListRename

		private class CommandPlayListRename : CommandBase
		{
			public CommandPlayListRename(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.PlayListView.Renameable;
				}
			}
			public override void DoCommand()
			{
				// Acts on the selected node, gated by the view's Renameable flag.
				Target.PlayListView.RenameItem(Target.PlayListView.SelectedNode);
			}
		}

		#endregion

		#region CommandPlayListPaste

		private class CommandPlayListPaste : CommandBase
		{
			public CommandPlayListPaste(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.PlayListView.Pasteable;
				}
			}
			public override void DoCommand()
			{
				// Pastes into the tree's selected node; SetMenuCommands also binds this command to
				// the song list's context-menu paste.
				Target.PlayListView.Paste(Target.PlayListView.SelectedNode);
			}
		}

		#endregion

		#region CommandPlayListImport

		private class CommandPlayListImport : CommandBase
		{
			public CommandPlayListImport(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected;
				}
			}
			public override void DoCommand()
			{
				// ShowImportForm throws when disconnected, but Enabled keeps menu and toolbar
				// paths from reaching it in that state.
				Target.ShowImportForm();
			}
		}

		#endregion

		#endregion

		#region Song Commands

		#region CommandSongDelete

		private class CommandSongDelete : CommandBase
		{
			public CommandSongDelete(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// SongView decides through GetCanDelete whether the current selection may be
					// deleted.
					return Target.IPodConnected && Target.SongView.GetCanDelete();
				}
			}
			public override void DoCommand()
			{
				Target.SongView.DeleteSelectedItems();
			}
		}

		#endregion

		#region CommandSongUnlink

		private class CommandSongUnlink : CommandBase
		{
			public CommandSongUnlink(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// SongView decides through GetCanUnlink whether the selection can be removed
					// from the shown playlist.
					return Target.IPodConnected && Target.SongView.GetCanUnlink();
				}
			}
			public override void DoCommand()
			{
				Target.SongView.UnlinkSelectedItems();
			}
		}

		#endregion

		#region CommandSongCopy

		private class CommandSongCopy : CommandBase
		{
			public CommandSongCopy(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.SongView.SelectedItems.Count > 0;
				}
			}
			public override void DoCommand()
			{
				Target.SongView.Copy();
			}
		}

		#endregion

		#region CommandSongCopyAsText

		private class CommandSongCopyAsText : CommandBase
		{
			public CommandSongCopyAsText(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.SongView.SelectedItems.Count > 0;
				}
			}
			public override void DoCommand()
			{
				Target.SongView.CopyAsText();
			}
		}

		#endregion

		#region CommandSongSelectAll
		
		private class CommandSongSelectAll : CommandBase
		{
			public CommandSongSelectAll(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.SongView.Items.Count > 0;
				}
			}
			public override void DoCommand()
			{
				// Focus moves to the song list first, then every row is selected.
				Target.SongView.Focus();
				Target.SongView.SelectAll();
			}
		}

		#endregion

		#region CommandSongScan

		private class CommandSongScan : CommandBase
		{
			public CommandSongScan(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.SongView.SelectedItems.Count > 0;
				}
			}
			public override void DoCommand()
			{
				// With an empty selection the command returns before any prompt appears.
				SongInfo[] sis = Target.SongView.GetSelectedSongInfos();
				if (sis.Length == 0)
				{
					return;
				}

				// Yes forces a rescan of every selected file, No rescans only changed ones, and
				// Cancel aborts; Button2 makes No the default, so pressing Enter picks the lighter
				// scan.
				DialogResult result = MessageBox.Show(
					"更新されていないファイルもスキャンしますか？（時間がかかります）",
					"選択した曲の MP3 タグの再読み込み",
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button2);
				if (result == DialogResult.Cancel)
				{
					return;
				}
				// Example: answering Yes gives force = true; answering No gives false.
				bool force = (result == DialogResult.Yes);

				try
				{
					Target.RescanTags(sis, force);
				}
				finally
				{
					// Runs even when the scan throws or is cut short: any unsaved database changes
					// are written and both views redrawn, so a partial rescan is still persisted.
					if (!Target.XPodDb.Saved)
					{
						Target.XPodDb.Write();
					}

					Target.PlayListView.RefreshAllNodes();
					Target.SongView.UpdateSongs();
				}
			}
		}

		#endregion

		#region CommandSongScanAll

		private class CommandSongScanAll : CommandBase
		{
			public CommandSongScanAll(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// Disabled when the database holds no songs, since there would be nothing to
					// scan.
					return Target.IPodConnected && Target.XPodDb.Songs.Count > 0;
				}
			}
			public override void DoCommand()
			{
				// Same three-way choice as the selected-song scan, but applied to every song in
				// the database.
				DialogResult result = MessageBox.Show(
					"更新されていないファイルもスキャンしますか？（ものすごい時間がかかります）",
					"全ての曲の MP3 タグの再読み込み",
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button2);
				if (result == DialogResult.Cancel)
				{
					return;
				}
				bool force = (result == DialogResult.Yes);

				try
				{
					// Scans every song in the database; see RescanAllTags.
					Target.RescanAllTags(force);
				}
				finally
				{
					if (!Target.XPodDb.Saved)
					{
						Target.XPodDb.Write();
					}

					Target.PlayListView.RefreshAllNodes();
					Target.SongView.UpdateSongs();
				}
			}
		}

		#endregion

		#region CommandSongReorderMode

		private class CommandSongReorderMode : CommandBase
		{
			public CommandSongReorderMode(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// Reorder mode is offered only when connected, a folder is shown, and that
					// folder reports SongReorderable.
					if (!Target.IPodConnected)
					{
						return false;
					}
					if (Target.SongView.FolderInfo == null)
					{
						return false;
					}
					return Target.SongView.FolderInfo.SongReorderable;
				}
			}
			public override bool Checked
			{
				get
				{
					if (!Target.IPodConnected)
					{
						return false;
					}
					// This value drives both the menu check mark and the toolbar button's pushed
					// state.
					return Target.SongView.SongReorderMode;
				}
			}
			public override void DoCommand()
			{
				// Toggles the mode; SongView raises SongReorderModeChanged, which this form
				// answers with UpdateControlState.
				Target.SongView.SongReorderMode = !Target.SongView.SongReorderMode;
			}
		}

		#endregion

		#region CommandSongDesort

		private class CommandSongDesort : CommandBase
		{
			public CommandSongDesort(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					if (!Target.IPodConnected)
					{
						return false;
					}

					// Offered only when the list has rows and is currently sorted.
					return Target.SongView.Items.Count > 0 && Target.SongView.IsItemSorted;
				}
			}
			public override void DoCommand()
			{
				Target.SongView.SortSongs(-1);
			}
		}

		#endregion

		#endregion

		#region Tool Commands

		#region CommandToolOpenTrashCan

		private class CommandToolOpenTrashCan : CommandBase
		{
			public CommandToolOpenTrashCan(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected;
				}
			}
			public override void DoCommand()
			{
				try
				{
					// The trash path is handed to the shell to open; any failure, such as a
					// missing directory, is swallowed silently.
					System.Diagnostics.Process.Start(Target.XPodDb.TrashPath);
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion

		#region CommandToolOption

		private class CommandToolOption : CommandBase
		{
			public CommandToolOption(MainForm target) : base(target) {}
			public override void DoCommand()
			{
				FormSetting form = new FormSetting();
				// The settings dialog receives the open database, or null while disconnected.
				form.XPodDb = Target.IPodConnected ? Target.XPodDb : null;
				form.ShowDialog(Target);
				// After the modal dialog closes, the title and toolbar are recomputed.
				Target.UpdateControlState();
			}
		}

		#endregion

		#endregion

		#region Help Commands

		#region CommandHelpAbout
		
		private class CommandHelpAbout : CommandBase
		{
			public CommandHelpAbout(MainForm target) : base(target) {}
			public override void DoCommand()
			{
				// Shows the about box modally, owned by the main form.
				new AboutForm().ShowDialog(this.Target);
			}
		}

		#endregion

		#endregion

		#region Player Commands

		#region PlayerCommandBase

		/// <summary>
		/// Adds helpers that turn the song list's selection into full paths of the files on the
		/// iPod, for the player and tag-editor commands.
		/// </summary>
		private abstract class PlayerCommandBase : CommandBase
		{
			public PlayerCommandBase(MainForm target) : base(target) {}

			protected string[] GetFilenames()
			{
				// Paths come in the order of SelectedItems; with nothing selected the array is
				// empty.
				ArrayList filenames = new ArrayList();
				foreach (ListViewItem item in Target.SongView.SelectedItems)
				{
					SongInfo file = Target.SongView.GetSongInfo(item);
					filenames.Add(file.Song.IPodFilenameFullPath);
				}

				return (string[])filenames.ToArray(typeof(string));
			}

			protected string GetFilename()
			{
				// Returns null when nothing is selected, otherwise only the first selected item's
				// path.
				if (Target.SongView.SelectedIndices.Count == 0)
				{
					return null;
				}
				SongInfo file = Target.SongView.GetSongInfo(Target.SongView.SelectedItems[0]);
				return file.Song.IPodFilenameFullPath;
			}
		}

		#endregion

		#region CommandToolEditTagFileExternal

		private class CommandToolEditTagFileExternal : PlayerCommandBase
		{
			public CommandToolEditTagFileExternal(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && Target.SongView.SelectedItems.Count > 0;
				}
			}
			public override void DoCommand()
			{
				// Uses the configured external editor path and passes every selected file in a
				// single call.
				SimpleTagEditor editor = new SimpleTagEditor(INI.Instance.ExternalTagEditorPath, true);
				editor.EditFilesTag(this.GetFilenames());
			}
		}

		#endregion

		#region CommandToolPlay

		private class CommandToolPlay : PlayerCommandBase
		{
			public CommandToolPlay(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// Enabled when the player can play on its own, or when connected with at least
					// one song selected and the player can take a file.
					return INI.Instance.PlayerFactory.GetPlayer().CanPlay || (this.Target.IPodConnected && INI.Instance.PlayerFactory.GetPlayer().CanPlayFile && Target.SongView.SelectedIndices.Count > 0);
				}
			}
			public override void DoCommand()
			{
				IMusicPlayer player = INI.Instance.PlayerFactory.GetPlayer();
				// Selected files win over a bare Play. Example: three songs selected; a player
				// with CanPlayFiles gets all three, one with only CanPlayFile gets the first.
				if (player.CanPlayFile && (Target.SongView.SelectedIndices.Count > 0))
				{
					if (player.CanPlayFiles)
					{
						player.PlayFiles(this.GetFilenames());
					}
					else
					{
						string filename = this.GetFilename();
						if (filename != null)
						{
							player.PlayFile(filename);
						}
					}
				}
				else if (player.CanPlay)
				{
					player.Play();
				}
			}
		}

		#endregion

		#region CommandToolStop

		private class CommandToolStop : PlayerCommandBase
		{
			public CommandToolStop(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					// The player is fetched from the factory on every check and every action
					// rather than held by the command.
					return INI.Instance.PlayerFactory.GetPlayer().CanStop;
				}
			}
			public override void DoCommand()
			{
				INI.Instance.PlayerFactory.GetPlayer().Stop();
			}
		}

		#endregion

		#region CommandToolPause

		private class CommandToolPause : PlayerCommandBase
		{
			public CommandToolPause(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return INI.Instance.PlayerFactory.GetPlayer().CanPause;
				}
			}
			public override void DoCommand()
			{
				INI.Instance.PlayerFactory.GetPlayer().Pause();
			}
		}

		#endregion

		#region CommandToolNext

		private class CommandToolNext : PlayerCommandBase
		{
			public CommandToolNext(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return INI.Instance.PlayerFactory.GetPlayer().CanNext;
				}
			}
			public override void DoCommand()
			{
				INI.Instance.PlayerFactory.GetPlayer().Next();
			}
		}

		#endregion

		#region CommandToolPrev

		private class CommandToolPrev : PlayerCommandBase
		{
			public CommandToolPrev(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return INI.Instance.PlayerFactory.GetPlayer().CanPrevious;
				}
			}
			public override void DoCommand()
			{
				INI.Instance.PlayerFactory.GetPlayer().Previous();
			}
		}

		#endregion

		#region CommandToolEnqueue

		private class CommandToolEnqueue : PlayerCommandBase
		{
			public CommandToolEnqueue(MainForm target) : base(target) {}
			public override bool Enabled
			{
				get
				{
					return Target.IPodConnected && INI.Instance.PlayerFactory.GetPlayer().CanEnqueueFile && Target.SongView.SelectedIndices.Count > 0;
				}
			}
			public override void DoCommand()
			{
				IMusicPlayer player = INI.Instance.PlayerFactory.GetPlayer();
				// The checks are repeated here because Enqueue(), used by Ctrl+Enter and
				// double-click, calls DoCommand without consulting Enabled.
				if (player.CanEnqueueFile && Target.SongView.SelectedIndices.Count > 0)
				{
					if (player.CanEnqueueFiles)
					{
						player.EnqueueFiles(this.GetFilenames());
					}
					else if (player.CanEnqueueFile)
					{
						string filename = this.GetFilename();
						if (filename != null)
						{
							player.EnqueueFile(filename);
						}
					}
				}
			}
		}

		#endregion

		#endregion

		#region TagScanner

		/// <summary>
		/// Progress job that rescans the tags of a fixed list of songs; the base receives a title,
		/// marked as forced when force is true, and songs.Length as the total.
		/// </summary>
		private class TagScanner : ProcessingBase
		{
			private ISong[] m_Songs;
			private bool m_Force;
			public TagScanner(ISong[] songs, bool force) : base("タグの再スキャン" + (force ? " (強制スキャン)" : "") , songs.Length)
			{
				if (songs == null)
				{
					throw EF.ArgumentNullException("songs");
				}

				m_Songs = songs;
				m_Force = force;
			}

			public override void DoProcess()
			{
				// Songs are handled in array order.
				foreach (ISong song in m_Songs)
				{
					// A false result from StartNext ends the job early; songs already rescanned
					// keep their new tags.
					if (!StartNext(song.Title))
					{
						return;
					}

					try
					{
						// A failure on one song is ignored, so the remaining songs are still
						// scanned.
						song.RescanTags(m_Force);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		#endregion

		#endregion

		#region ctor / init

		/// <summary>
		/// Designer-created controls; the menu items and toolbar buttons double as keys in
		/// m_CommandDictionary.
		/// </summary>
		private MainMenu mainMenu1;
		private MenuItem menuItemFile;
		private MenuItem menuItemFileOpen;
		private MenuItem menuItemFileClose;
		private MenuItem menuItem2;
		private MenuItem menuItemExit;
		private System.Windows.Forms.ImageList imageList1;
		private ToolBarButton toolBarButtonOpen;
		private ToolBarButton toolBarButton1;
		private StatusBar StatusBar;
		private System.Windows.Forms.Panel PanelLeft;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private ToolBar ToolBar;
		private PlayListView PlayListView;
		private MenuItem menuItemPlayList;
		private MenuItem menuItemPlayListNew;
		private MenuItem menuItemPlayListDelete;
		private MenuItem menuItemPlayListRename;
		private SongView SongView;
		private ImageList imageList2;
		private MenuItem menuItem4;
		private MenuItem menuItemSongCopy;
		private MenuItem menuItemSongSelectAll;
		private MenuItem menuItemSong;
		private StatusBarPanel statusBarPanelProgress;
		private StatusBarPanel statusBarPanelMessage;
		private StatusBarPanel statusBarPanelSong;
		private StatusBarPanel statusBarPanelPlayList;
		private MenuItem menuItemHelp;
		private MenuItem menuItemHelpAbout;
		private MenuItem menuItemSongScanTags;
		private MenuItem menuItemSongScanTagsSelected;
		private MenuItem menuItemSongCopyAsText;
		private MenuItem menuItemFileSave;
		private ToolBarButton toolBarButtonSave;
		private MenuItem menuItemTool;
		private MenuItem menuItemToolOption;
		private MenuItem menuItemPlayListPaste;
		private MenuItem menuItem3;
		private MenuItem menuItemPlayListImport;
		private MenuItem menuItem1;
		private ToolBarButton toolBarButtonImport;
		private MenuItem menuItemSongDelete;
		private MenuItem menuItem6;
		private MenuItem menuItemSongUnlink;
		private ContextMenu contextMenuSongView;
		private ContextMenu ContextMenuPlayList;
		private MenuItem menuItemSongDeleteC;
		private MenuItem menuItemSongCopyC;
		private MenuItem menuItemSongUnlinkC;
		private MenuItem menuItemSongCopyAsTextC;
		private MenuItem menuItem10;
		private MenuItem menuItemSongPasteC;
		private MenuItem menuItemPlayListNewC;
		private MenuItem menuItemPlayListDeleteC;
		private MenuItem menuItemPlayListRenameC;
		private MenuItem menuItem9;
		private MenuItem menuItemPlayListPasteC;
		private MenuItem menuItem12;
		private MenuItem menuItemPlayListImportC;
		private MenuItem menuItem5;
		private MenuItem menuItemSongScanTagsSelectedC;
		private MenuItem menuItem7;
        private MenuItem menuItem8;
		private MenuItem menuItemSongReorderMode;
		private ToolBarButton toolBarButton2;
		private ToolBarButton toolBarButtonSongReorderMode;
		private MenuItem menuItemSongDesort;
		private MenuItem menuItem11;
        private MenuItem menuItemToolOpenTrashCan;
        private MenuItem menuItem13;
        private MenuItem menuItemToolEditTag;
        private MenuItem menuItemSongPlayC;
        private MenuItem menuItemSongEnqueueC;
        private MenuItem menuItemSongEditTagC;
		private MenuItem menuItem15;
		/// <summary>
		/// DDE server under the service name "KKI"; its handlers accept only the "system" topic.
		/// </summary>
		private DdeServer MyDdeServer;
        private ToolBarButton toolBarButton4;
		private ToolBarButton toolBarButtonPrev;
		private ToolBarButton toolBarButtonPlay;
		private ToolBarButton toolBarButtonStop;
		private ToolBarButton toolBarButtonPause;
		private ToolBarButton toolBarButtonNext;
		private ToolBarButton toolBarButtonEnqueue;
        private MenuItem menuItemToolPlay;
        private MenuItem menuItem22;
        private MenuItem menuItemToolNext;
        private MenuItem menuItemToolPrev;
        private MenuItem menuItemToolStop;
        private MenuItem menuItemToolPause;
        private MenuItem menuItemToolEnqueue;
        private MenuItem menuItem14;
		/// <summary>
		/// Container for designer components, including MyDdeServer and the image lists; Dispose
		/// releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Null while disconnected; IPodConnected and every command's Enabled depend on this test.
		/// </summary>
		private XPodDb m_XPodDb = null;
		/// <summary>
		/// Set by the caller before the form is first activated, run once by StartForm, then
		/// cleared.
		/// </summary>
		private ArgCommand m_StartUpCommand = null;
		/// <summary>
		/// One-shot timer that merges a burst of song-change notifications into a single refresh.
		/// </summary>
		private System.Timers.Timer m_SongChangeTimer = null;
		/// <summary>
		/// Background queue of externally received commands; created in MyInit, started in
		/// StartForm.
		/// </summary>
		private CommandHandler m_CommandHandler = null;
		/// <summary>
		/// The single modeless import window, or null when none is open.
		/// </summary>
		private ImportForm m_ImportForm = null;
		/// <summary>
		/// Filled by SetMenuCommands; read on popup, toolbar refresh and click.
		/// </summary>
		private CommandDictionary m_CommandDictionary = new CommandDictionary();

		/// <summary>
		/// InitializeComponent must run first, because MyInit touches the controls it creates.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
			MyInit();
		}



		#region Dispose

		/// <summary>
		/// Disposing the designer container also disposes the components registered in it.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Designer generated code

		/// <summary>
		/// Designer code: builds the menus, toolbar, status bar and views, points every command
		/// menu item's Click at MenuDoCommand and every menu's Popup at MenuPopup, and hooks the
		/// view and DDE events to this form's handlers.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemFile = new System.Windows.Forms.MenuItem();
            this.menuItemFileOpen = new System.Windows.Forms.MenuItem();
            this.menuItemFileSave = new System.Windows.Forms.MenuItem();
            this.menuItemFileClose = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemPlayList = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListNew = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListDelete = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListRename = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListPaste = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListImport = new System.Windows.Forms.MenuItem();
            this.menuItemSong = new System.Windows.Forms.MenuItem();
            this.menuItemSongDelete = new System.Windows.Forms.MenuItem();
            this.menuItemSongUnlink = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItemSongCopy = new System.Windows.Forms.MenuItem();
            this.menuItemSongCopyAsText = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItemSongSelectAll = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItemSongScanTagsSelected = new System.Windows.Forms.MenuItem();
            this.menuItemSongScanTags = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItemSongReorderMode = new System.Windows.Forms.MenuItem();
            this.menuItemSongDesort = new System.Windows.Forms.MenuItem();
            this.menuItemTool = new System.Windows.Forms.MenuItem();
            this.menuItemToolOpenTrashCan = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuItemToolPrev = new System.Windows.Forms.MenuItem();
            this.menuItemToolPlay = new System.Windows.Forms.MenuItem();
            this.menuItemToolPause = new System.Windows.Forms.MenuItem();
            this.menuItemToolStop = new System.Windows.Forms.MenuItem();
            this.menuItemToolNext = new System.Windows.Forms.MenuItem();
            this.menuItemToolEnqueue = new System.Windows.Forms.MenuItem();
            this.menuItem22 = new System.Windows.Forms.MenuItem();
            this.menuItemToolEditTag = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItemToolOption = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemHelpAbout = new System.Windows.Forms.MenuItem();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.ToolBar = new System.Windows.Forms.ToolBar();
            this.toolBarButtonOpen = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonSave = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonImport = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonSongReorderMode = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonPrev = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonPlay = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonPause = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonStop = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonNext = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonEnqueue = new System.Windows.Forms.ToolBarButton();
            this.StatusBar = new System.Windows.Forms.StatusBar();
            this.statusBarPanelPlayList = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanelSong = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanelProgress = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanelMessage = new System.Windows.Forms.StatusBarPanel();
            this.PanelLeft = new System.Windows.Forms.Panel();
            this.PlayListView = new XPod.GUI.Lib.PlayListView();
            this.ContextMenuPlayList = new System.Windows.Forms.ContextMenu();
            this.menuItemPlayListNewC = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListDeleteC = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListRenameC = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListPasteC = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItemPlayListImportC = new System.Windows.Forms.MenuItem();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SongView = new XPod.GUI.Lib.SongView();
            this.contextMenuSongView = new System.Windows.Forms.ContextMenu();
            this.menuItemSongDeleteC = new System.Windows.Forms.MenuItem();
            this.menuItemSongUnlinkC = new System.Windows.Forms.MenuItem();
            this.menuItemSongCopyC = new System.Windows.Forms.MenuItem();
            this.menuItemSongCopyAsTextC = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItemSongPasteC = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItemSongScanTagsSelectedC = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuItemSongPlayC = new System.Windows.Forms.MenuItem();
            this.menuItemSongEnqueueC = new System.Windows.Forms.MenuItem();
            this.menuItemSongEditTagC = new System.Windows.Forms.MenuItem();
            this.MyDdeServer = new Britero.Sipc.Dde.DdeServer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelPlayList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSong)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMessage)).BeginInit();
            this.PanelLeft.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFile,
            this.menuItemPlayList,
            this.menuItemSong,
            this.menuItemTool,
            this.menuItemHelp,
            this.menuItem15});
            // 
            // menuItemFile
            // 
            this.menuItemFile.Index = 0;
            this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFileOpen,
            this.menuItemFileSave,
            this.menuItemFileClose,
            this.menuItem2,
            this.menuItemExit});
            this.menuItemFile.Text = "&iPod";
            this.menuItemFile.Popup += new System.EventHandler(this.MenuPopup);
            // 
            // menuItemFileOpen
            // 
            this.menuItemFileOpen.Index = 0;
            this.menuItemFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuItemFileOpen.Text = "iPod へ接続(&C)...";
            this.menuItemFileOpen.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemFileSave
            // 
            this.menuItemFileSave.Index = 1;
            this.menuItemFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuItemFileSave.Text = "変更を書き込み(&S)";
            this.menuItemFileSave.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemFileClose
            // 
            this.menuItemFileClose.Index = 2;
            this.menuItemFileClose.Text = "iPod から切断(&D)...";
            this.menuItemFileClose.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.Text = "-";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 4;
            this.menuItemExit.Text = "K/Ki の終了(&X)";
            this.menuItemExit.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemPlayList
            // 
            this.menuItemPlayList.Index = 1;
            this.menuItemPlayList.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemPlayListNew,
            this.menuItemPlayListDelete,
            this.menuItemPlayListRename,
            this.menuItem3,
            this.menuItemPlayListPaste,
            this.menuItem1,
            this.menuItemPlayListImport});
            this.menuItemPlayList.Text = "プレイリスト(&P)";
            this.menuItemPlayList.Popup += new System.EventHandler(this.MenuPopup);
            // 
            // menuItemPlayListNew
            // 
            this.menuItemPlayListNew.Index = 0;
            this.menuItemPlayListNew.Shortcut = System.Windows.Forms.Shortcut.Ins;
            this.menuItemPlayListNew.Text = "新規プレイリスト(&N)";
            this.menuItemPlayListNew.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemPlayListDelete
            // 
            this.menuItemPlayListDelete.Index = 1;
            this.menuItemPlayListDelete.Text = "削除(&D)...";
            this.menuItemPlayListDelete.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemPlayListRename
            // 
            this.menuItemPlayListRename.Index = 2;
            this.menuItemPlayListRename.Shortcut = System.Windows.Forms.Shortcut.F2;
            this.menuItemPlayListRename.Text = "名前の変更(&R)";
            this.menuItemPlayListRename.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 3;
            this.menuItem3.Text = "-";
            // 
            // menuItemPlayListPaste
            // 
            this.menuItemPlayListPaste.Index = 4;
            this.menuItemPlayListPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.menuItemPlayListPaste.Text = "曲を貼り付け(&P)";
            this.menuItemPlayListPaste.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 5;
            this.menuItem1.Text = "-";
            // 
            // menuItemPlayListImport
            // 
            this.menuItemPlayListImport.Index = 6;
            this.menuItemPlayListImport.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
            this.menuItemPlayListImport.Text = "インポート(&I)";
            this.menuItemPlayListImport.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSong
            // 
            this.menuItemSong.Index = 2;
            this.menuItemSong.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSongDelete,
            this.menuItemSongUnlink,
            this.menuItem6,
            this.menuItemSongCopy,
            this.menuItemSongCopyAsText,
            this.menuItem4,
            this.menuItemSongSelectAll,
            this.menuItem7,
            this.menuItemSongScanTagsSelected,
            this.menuItemSongScanTags,
            this.menuItem8,
            this.menuItemSongReorderMode,
            this.menuItemSongDesort});
            this.menuItemSong.Text = "曲(&S)";
            this.menuItemSong.Popup += new System.EventHandler(this.MenuPopup);
            // 
            // menuItemSongDelete
            // 
            this.menuItemSongDelete.Index = 0;
            this.menuItemSongDelete.Text = "iPod からファイルを削除...";
            this.menuItemSongDelete.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongUnlink
            // 
            this.menuItemSongUnlink.Index = 1;
            this.menuItemSongUnlink.Text = "削除(&D)...";
            this.menuItemSongUnlink.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.Text = "-";
            // 
            // menuItemSongCopy
            // 
            this.menuItemSongCopy.Index = 3;
            this.menuItemSongCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.menuItemSongCopy.Text = "コピー(&C)";
            this.menuItemSongCopy.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongCopyAsText
            // 
            this.menuItemSongCopyAsText.Index = 4;
            this.menuItemSongCopyAsText.Text = "曲情報のコピー(&E)";
            this.menuItemSongCopyAsText.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 5;
            this.menuItem4.Text = "-";
            // 
            // menuItemSongSelectAll
            // 
            this.menuItemSongSelectAll.Index = 6;
            this.menuItemSongSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.menuItemSongSelectAll.Text = "全て選択(&A)";
            this.menuItemSongSelectAll.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 7;
            this.menuItem7.Text = "-";
            // 
            // menuItemSongScanTagsSelected
            // 
            this.menuItemSongScanTagsSelected.Index = 8;
            this.menuItemSongScanTagsSelected.Text = "選択した曲の再スキャン(&S)...";
            this.menuItemSongScanTagsSelected.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongScanTags
            // 
            this.menuItemSongScanTags.Index = 9;
            this.menuItemSongScanTags.Text = "全ての曲の再スキャン...";
            this.menuItemSongScanTags.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 10;
            this.menuItem8.Text = "-";
            // 
            // menuItemSongReorderMode
            // 
            this.menuItemSongReorderMode.Index = 11;
            this.menuItemSongReorderMode.Text = "曲順変更モード(&O)";
            this.menuItemSongReorderMode.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongDesort
            // 
            this.menuItemSongDesort.Index = 12;
            this.menuItemSongDesort.Text = "ソートの解除(&N)";
            this.menuItemSongDesort.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemTool
            // 
            this.menuItemTool.Index = 3;
            this.menuItemTool.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemToolOpenTrashCan,
            this.menuItem13,
            this.menuItemToolPrev,
            this.menuItemToolPlay,
            this.menuItemToolPause,
            this.menuItemToolStop,
            this.menuItemToolNext,
            this.menuItemToolEnqueue,
            this.menuItem22,
            this.menuItemToolEditTag,
            this.menuItem11,
            this.menuItemToolOption});
            this.menuItemTool.Text = "ツール(&T)";
            this.menuItemTool.Popup += new System.EventHandler(this.MenuPopup);
            // 
            // menuItemToolOpenTrashCan
            // 
            this.menuItemToolOpenTrashCan.Index = 0;
            this.menuItemToolOpenTrashCan.Text = "ゴミディレクトリを開く(&H)";
            this.menuItemToolOpenTrashCan.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 1;
            this.menuItem13.Text = "-";
            // 
            // menuItemToolPrev
            // 
            this.menuItemToolPrev.Index = 2;
            this.menuItemToolPrev.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.menuItemToolPrev.Text = "再生アプリで前のトラックへ(&Z)";
            this.menuItemToolPrev.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemToolPlay
            // 
            this.menuItemToolPlay.Index = 3;
            this.menuItemToolPlay.Text = "再生アプリで再生(&X)";
            this.menuItemToolPlay.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemToolPause
            // 
            this.menuItemToolPause.Index = 4;
            this.menuItemToolPause.Text = "再生アプリで再生を一時停止(&C)";
            this.menuItemToolPause.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemToolStop
            // 
            this.menuItemToolStop.Index = 5;
            this.menuItemToolStop.Text = "再生アプリで再生を停止(&V)";
            this.menuItemToolStop.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemToolNext
            // 
            this.menuItemToolNext.Index = 6;
            this.menuItemToolNext.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.menuItemToolNext.Text = "再生アプリで次のトラックへ(&B)";
            this.menuItemToolNext.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemToolEnqueue
            // 
            this.menuItemToolEnqueue.Index = 7;
            this.menuItemToolEnqueue.Text = "再生アプリのキューに追加(&N)";
            this.menuItemToolEnqueue.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem22
            // 
            this.menuItem22.Index = 8;
            this.menuItem22.Text = "-";
            // 
            // menuItemToolEditTag
            // 
            this.menuItemToolEditTag.Index = 9;
            this.menuItemToolEditTag.Text = "外部アプリでタグ編集(&T)";
            this.menuItemToolEditTag.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 10;
            this.menuItem11.Text = "-";
            // 
            // menuItemToolOption
            // 
            this.menuItemToolOption.Index = 11;
            this.menuItemToolOption.Text = "オプション(&O)...";
            this.menuItemToolOption.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 4;
            this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemHelpAbout});
            this.menuItemHelp.Text = "ヘルプ(&H)";
            this.menuItemHelp.Popup += new System.EventHandler(this.MenuPopup);
            // 
            // menuItemHelpAbout
            // 
            this.menuItemHelpAbout.Index = 0;
            this.menuItemHelpAbout.Text = "バージョン情報(&A)...";
            this.menuItemHelpAbout.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem15
            // 
            this.menuItem15.Index = 5;
            this.menuItem15.Text = "test";
            this.menuItem15.Visible = false;
            this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ToolBar
            // 
            this.ToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.ToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonOpen,
            this.toolBarButtonSave,
            this.toolBarButton1,
            this.toolBarButtonImport,
            this.toolBarButton2,
            this.toolBarButtonSongReorderMode,
            this.toolBarButton4,
            this.toolBarButtonPrev,
            this.toolBarButtonPlay,
            this.toolBarButtonPause,
            this.toolBarButtonStop,
            this.toolBarButtonNext,
            this.toolBarButtonEnqueue});
            this.ToolBar.Divider = false;
            this.ToolBar.DropDownArrows = true;
            this.ToolBar.ImageList = this.imageList1;
            this.ToolBar.Name = "ToolBar";
            this.ToolBar.ShowToolTips = true;
            this.ToolBar.Size = new System.Drawing.Size(748, 23);
            this.ToolBar.TabIndex = 3;
            this.ToolBar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.ToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolBarDoCommand);
            // 
            // toolBarButtonOpen
            // 
            this.toolBarButtonOpen.ImageIndex = 0;
            this.toolBarButtonOpen.ToolTipText = "iPodを開きます。";
            // 
            // toolBarButtonSave
            // 
            this.toolBarButtonSave.ImageIndex = 1;
            this.toolBarButtonSave.ToolTipText = "変更を強制的に保存します。デバッグ用なので、普通は必要ないです。";
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButtonImport
            // 
            this.toolBarButtonImport.ImageIndex = 2;
            this.toolBarButtonImport.ToolTipText = "プレイリストにディレクトリなどをインポートします。";
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButtonSongReorderMode
            // 
            this.toolBarButtonSongReorderMode.ImageIndex = 3;
            this.toolBarButtonSongReorderMode.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.toolBarButtonSongReorderMode.ToolTipText = "プレイリスト内の曲順変更のモードを設定／解除します。";
            // 
            // toolBarButton4
            // 
            this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButtonPrev
            // 
            this.toolBarButtonPrev.ImageIndex = 4;
            this.toolBarButtonPrev.ToolTipText = "（再生アプリで）前のトラックに移動します。";
            // 
            // toolBarButtonPlay
            // 
            this.toolBarButtonPlay.ImageIndex = 5;
            this.toolBarButtonPlay.ToolTipText = "（再生アプリで）再生します。Enterキーでも。";
            // 
            // toolBarButtonPause
            // 
            this.toolBarButtonPause.ImageIndex = 7;
            this.toolBarButtonPause.ToolTipText = "（再生アプリで）再生を一時停止します。";
            // 
            // toolBarButtonStop
            // 
            this.toolBarButtonStop.ImageIndex = 6;
            this.toolBarButtonStop.ToolTipText = "（再生アプリで）再生を停止します。";
            // 
            // toolBarButtonNext
            // 
            this.toolBarButtonNext.ImageIndex = 8;
            this.toolBarButtonNext.ToolTipText = "（再生アプリで）次のトラックに移動します。";
            // 
            // toolBarButtonEnqueue
            // 
            this.toolBarButtonEnqueue.ImageIndex = 9;
            this.toolBarButtonEnqueue.ToolTipText = "（再生アプリの）キューに追加します。CTRL+Enter キーでも。";
            // 
            // StatusBar
            // 
            this.StatusBar.Location = new System.Drawing.Point(0, 491);
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanelPlayList,
            this.statusBarPanelSong,
            this.statusBarPanelProgress,
            this.statusBarPanelMessage});
            this.StatusBar.ShowPanels = true;
            this.StatusBar.Size = new System.Drawing.Size(748, 22);
            this.StatusBar.TabIndex = 4;
            // 
            // statusBarPanelPlayList
            // 
            this.statusBarPanelPlayList.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanelPlayList.MinWidth = 150;
            this.statusBarPanelPlayList.Width = 150;
            // 
            // statusBarPanelSong
            // 
            this.statusBarPanelSong.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanelSong.MinWidth = 200;
            this.statusBarPanelSong.Width = 200;
            // 
            // statusBarPanelProgress
            // 
            this.statusBarPanelProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanelProgress.MinWidth = 80;
            this.statusBarPanelProgress.Width = 80;
            // 
            // statusBarPanelMessage
            // 
            this.statusBarPanelMessage.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.statusBarPanelMessage.Width = 302;
            // 
            // PanelLeft
            // 
            this.PanelLeft.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.PlayListView});
            this.PanelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.PanelLeft.Location = new System.Drawing.Point(0, 23);
            this.PanelLeft.Name = "PanelLeft";
            this.PanelLeft.Size = new System.Drawing.Size(200, 468);
            this.PanelLeft.TabIndex = 5;
            // 
            // PlayListView
            // 
            this.PlayListView.AllowDrop = true;
            this.PlayListView.ContextMenu = this.ContextMenuPlayList;
            this.PlayListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PlayListView.HideSelection = false;
            this.PlayListView.ImageList = this.imageList2;
            this.PlayListView.Name = "PlayListView";
            this.PlayListView.PathSeparator = "\t";
            this.PlayListView.Size = new System.Drawing.Size(200, 468);
            this.PlayListView.TabIndex = 0;
            this.PlayListView.XPodDb = null;
            this.PlayListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PlayListView_KeyDown);
            this.PlayListView.PlayListContentChanged += new XPod.GUI.Lib.PlayListContentChangedEventHandler(this.PlayListView_SelectedPlayListContentChanged);
            this.PlayListView.SelectedPlayListChanged += new XPod.GUI.Lib.SelectedPlayListChangedEventHandler(this.PlayListView_SelectedPlayListChanged);
            this.PlayListView.StatusMessage += new XPod.GUI.Lib.MessageEventHandler(this.PlayListView_StatusMessage);
            // 
            // ContextMenuPlayList
            // 
            this.ContextMenuPlayList.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemPlayListNewC,
            this.menuItemPlayListDeleteC,
            this.menuItemPlayListRenameC,
            this.menuItem9,
            this.menuItemPlayListPasteC,
            this.menuItem12,
            this.menuItemPlayListImportC});
            this.ContextMenuPlayList.Popup += new System.EventHandler(this.MenuPopup);
            // 
            // menuItemPlayListNewC
            // 
            this.menuItemPlayListNewC.Index = 0;
            this.menuItemPlayListNewC.Text = "新規プレイリスト(&N)";
            this.menuItemPlayListNewC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemPlayListDeleteC
            // 
            this.menuItemPlayListDeleteC.Index = 1;
            this.menuItemPlayListDeleteC.Text = "削除(&D)...";
            this.menuItemPlayListDeleteC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemPlayListRenameC
            // 
            this.menuItemPlayListRenameC.Index = 2;
            this.menuItemPlayListRenameC.Text = "名前の変更(&R)";
            this.menuItemPlayListRenameC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 3;
            this.menuItem9.Text = "-";
            // 
            // menuItemPlayListPasteC
            // 
            this.menuItemPlayListPasteC.Index = 4;
            this.menuItemPlayListPasteC.Text = "曲を貼り付け(&P)";
            this.menuItemPlayListPasteC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 5;
            this.menuItem12.Text = "-";
            // 
            // menuItemPlayListImportC
            // 
            this.menuItemPlayListImportC.Index = 6;
            this.menuItemPlayListImportC.Text = "インポート(&I)";
            this.menuItemPlayListImportC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // imageList2
            // 
            this.imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(200, 23);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 468);
            this.splitter1.TabIndex = 6;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.SongView});
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(203, 23);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(545, 468);
            this.panel1.TabIndex = 7;
            // 
            // SongView
            // 
            this.SongView.AllowColumnReorder = true;
            this.SongView.AllowDrop = true;
            this.SongView.ContextMenu = this.contextMenuSongView;
            this.SongView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SongView.FolderInfo = null;
            this.SongView.FullRowSelect = true;
            this.SongView.HideSelection = false;
            this.SongView.Name = "SongView";
            this.SongView.SmallImageList = this.imageList2;
            this.SongView.SongReorderMode = false;
            this.SongView.Size = new System.Drawing.Size(545, 468);
            this.SongView.TabIndex = 0;
            this.SongView.View = System.Windows.Forms.View.Details;
            this.SongView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SongView_KeyDown);
            this.SongView.AfterDeleteSongs += new XPod.GUI.Lib.SongsDeleteEventHandler(this.SongView_AfterDeleteSongs);
            this.SongView.DoubleClick += new System.EventHandler(this.SongView_DoubleClick);
            this.SongView.BeforeUnlinkSongs += new XPod.GUI.Lib.SongsDeleteEventHandler(this.SongView_BeforeUnlinkSongs);
            this.SongView.ContentChanged += new XPod.GUI.Lib.PlayListContentChangedEventHandler(this.SongView_ContentChanged);
            this.SongView.SelectedSongChanged += new XPod.GUI.Lib.PlayListContentChangedEventHandler(this.SongView_SelectedSongChanged);
            this.SongView.SongReorderModeChanged += new System.EventHandler(this.SongView_SongReorderModeChanged);
            this.SongView.BeforeDeleteSongs += new XPod.GUI.Lib.SongsDeleteEventHandler(this.SongView_BeforeDeleteSongs);
            this.SongView.StatusMessage += new XPod.GUI.Lib.MessageEventHandler(this.SongView_StatusMessage);
            this.SongView.AfterUnlinkSongs += new XPod.GUI.Lib.SongsDeleteEventHandler(this.SongView_AfterUnlinkSongs);
            // 
            // contextMenuSongView
            // 
            this.contextMenuSongView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSongDeleteC,
            this.menuItemSongUnlinkC,
            this.menuItemSongCopyC,
            this.menuItemSongCopyAsTextC,
            this.menuItem10,
            this.menuItemSongPasteC,
            this.menuItem5,
            this.menuItemSongScanTagsSelectedC,
            this.menuItem14,
            this.menuItemSongPlayC,
            this.menuItemSongEnqueueC,
            this.menuItemSongEditTagC});
            this.contextMenuSongView.Popup += new System.EventHandler(this.MenuPopup);
            // 
            // menuItemSongDeleteC
            // 
            this.menuItemSongDeleteC.Index = 0;
            this.menuItemSongDeleteC.Text = "iPod からファイルを削除(&E)...";
            this.menuItemSongDeleteC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongUnlinkC
            // 
            this.menuItemSongUnlinkC.Index = 1;
            this.menuItemSongUnlinkC.Text = "削除(&D)...";
            this.menuItemSongUnlinkC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongCopyC
            // 
            this.menuItemSongCopyC.Index = 2;
            this.menuItemSongCopyC.Text = "コピー(&C)";
            this.menuItemSongCopyC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongCopyAsTextC
            // 
            this.menuItemSongCopyAsTextC.Index = 3;
            this.menuItemSongCopyAsTextC.Text = "曲情報をコピー(&E)";
            this.menuItemSongCopyAsTextC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 4;
            this.menuItem10.Text = "-";
            // 
            // menuItemSongPasteC
            // 
            this.menuItemSongPasteC.Index = 5;
            this.menuItemSongPasteC.Text = "貼り付け(&P)";
            this.menuItemSongPasteC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 6;
            this.menuItem5.Text = "-";
            // 
            // menuItemSongScanTagsSelectedC
            // 
            this.menuItemSongScanTagsSelectedC.Index = 7;
            this.menuItemSongScanTagsSelectedC.Text = "選択した曲の再スキャン(&S)...";
            this.menuItemSongScanTagsSelectedC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItem14
            // 
            this.menuItem14.Index = 8;
            this.menuItem14.Text = "-";
            // 
            // menuItemSongPlayC
            // 
            this.menuItemSongPlayC.Index = 9;
            this.menuItemSongPlayC.Text = "再生アプリで再生(&L)";
            this.menuItemSongPlayC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongEnqueueC
            // 
            this.menuItemSongEnqueueC.Index = 10;
            this.menuItemSongEnqueueC.Text = "再生アプリのキューに入れる(&Q)";
            this.menuItemSongEnqueueC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // menuItemSongEditTagC
            // 
            this.menuItemSongEditTagC.Index = 11;
            this.menuItemSongEditTagC.Text = "外部アプリでタグ編集(&T)";
            this.menuItemSongEditTagC.Click += new System.EventHandler(this.MenuDoCommand);
            // 
            // MyDdeServer
            // 
            this.MyDdeServer.ServiceName = "KKI";
            this.MyDdeServer.Execute += new Britero.Sipc.Dde.DdeExecuteEventHandler(this.MyDdeServer_Execute);
            this.MyDdeServer.Connect += new Britero.Sipc.Dde.DdeConnectEventHandler(this.MyDdeServer_Connect);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(748, 513);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.panel1,
            this.splitter1,
            this.PanelLeft,
            this.StatusBar,
            this.ToolBar});
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.MinimumSize = new System.Drawing.Size(150, 150);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "K/Ki";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelPlayList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSong)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelMessage)).EndInit();
            this.PanelLeft.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion


		private void MyInit()
		{
            m_SongChangeTimer = new System.Timers.Timer();
            // AutoReset false makes each Start produce at most one Elapsed event.
            m_SongChangeTimer.AutoReset = false;
            // The refresh touches the controls, so it runs on this form's thread.
            m_SongChangeTimer.SynchronizingObject = this;
            m_SongChangeTimer.Elapsed += new System.Timers.ElapsedEventHandler(SongChangeTimer_Elapsed);
		
			// commands
			m_CommandHandler = new CommandHandler(this);

			// state
            SongView.SetColumns();
            // Layout is restored before the first state update, so the saved window size is
            // applied before display.
            RestoreWindowState();
            // Commands must be registered before UpdateControlState, which looks up every toolbar
            // button in the dictionary.
            SetMenuCommands();
			// The idle handler applies song-selection changes once the message queue empties.
			Application.Idle += new EventHandler(Application_Idle);
			UpdateControlState();
		}

		#endregion

		#region DB Access

		/// <summary>
		/// XpodDb オブジェクトを取得します
		/// </summary>
		public XPodDb XPodDb
		{
			get { return m_XPodDb; }
		}


		/// <summary>
		/// Ｘ−Ｐｏｄと接続されていれば true
		/// </summary>
		public bool IPodConnected
		{
			// Connection state is simply whether a database object is held.
			get { return (m_XPodDb != null); }
		}

		#endregion
		
		#region Events (IImportTarget)

		/// <summary>
		/// Raised after a database is opened or closed.
		/// </summary>
		public event EventHandler XPodDbChanged;
		/// <summary>
		/// Raised when the selected folder changes or the connection closes.
		/// </summary>
		public event EventHandler FolderInfoChanged;

		protected virtual void OnXPodDbChanged()
		{
			if (XPodDbChanged != null)
			{
				XPodDbChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnFolderInfoChanged()
		{
			if (FolderInfoChanged != null)
			{
				FolderInfoChanged(this, EventArgs.Empty);
			}
		}

	
		#endregion

		#region UI

		/// <summary>
		/// 選択されているフォルダ情報を取得します
		/// </summary>
		public FolderInfo CurrentFolderInfo
		{
			// Null while disconnected; otherwise the folder of the tree's selected node.
			get
			{
				if (!IPodConnected)
				{
					return null;
				}

				return PlayListView.GetSelectedFolderInfo();
			}
		}

		/// <summary>
		/// リストのルートのフォルダ情報を取得します
		/// </summary>
		public FolderInfo IPodFolderInfo
		{
			get
			{
				if (!IPodConnected)
				{
					return null;
				}

				// Root folder of the tree, or null while disconnected.
				return PlayListView.RootFolderInfo;
			}
		}

		/// <summary>
		/// 起動時のコマンドをセットします
		/// </summary>
		public ArgCommand StartUpCommand
		{
			// Write-only; null is rejected, so clearing happens only inside StartForm.
			set
			{
				if (value == null)
				{
					throw EF.ArgumentNullException("value");
				}

				m_StartUpCommand = value;
			}
		}


		/// <summary>
		/// コマンドを処理します
		/// </summary>
		public void ProcessCommand(ArgCommand command)
		{
			// The lock is taken before the null check so that the finally block always releases
			// it; a null lock object is tolerated.
			SystemLock lockObj = XPodSipc.GetCommandLock();
			try
			{
				if (command == null)
				{
					throw EF.ArgumentNullException("command");
				}

				// import
				if (command is ArgCommand.Import)
				{
					// Import and Add both carry file names through FilesCommandBase.
					ArgCommand.FilesCommandBase c = (ArgCommand.FilesCommandBase)command;

					// Opens or reuses the import window, then starts it searching the given files;
					// while disconnected ShowImportForm throws and the error is reported below.
					ShowImportForm();
					m_ImportForm.Search(c.FileNames);
				}
					// add
				else if (command is ArgCommand.Add)
				{
					ArgCommand.FilesCommandBase c = (ArgCommand.FilesCommandBase)command;

					// Add passes its files straight to the playlist view.
					PlayListView.AddFiles(c.FileNames);
				}
					// close
				else if (command is ArgCommand.Close)
				{
					// Close is ignored when nothing is open.
					if (IPodConnected)
					{
						CloseXPod();
					}
				}
					// open
				else if (command is ArgCommand.Open)
				{
					ArgCommand.Open c = (ArgCommand.Open)command;

					// Opens the configured iPod home unless the command supplies its own path.
					string ipodRoot = INI.Instance.IPodHome;
					if (c.Arg != null)
					{
						ipodRoot = c.Arg;
					}

					OpenXPod(ipodRoot);
				}
			}
			catch (Exception ex)
			{
				// Every failure is reported here, so few exceptions reach CommandHandler's
				// EndInvoke.
				Common.Error(ex);
			}
			finally
			{
				// release application lock
				if (lockObj != null)
				{
					lockObj.Dispose();
				}
			}
		}

		/// <summary>
		/// SIPC 経由のコマンドを処理します
		/// </summary>
		private void Server_Message(object sender, SipcMessageEventArgs e)
		{
			// Only the do-command message is handled; its payload is cast to ArgCommand and
			// queued, and Enqueue's lock makes this callable from any thread.
			if( e.Message.MessageName == XPodSipc.EVENT_DO_COMMAND )
			{
				m_CommandHandler.Enqueue( (ArgCommand)e.Message.Data );
			}
		}


		/// <summary>
		/// メニュー項目用コマンドを生成
		/// </summary>
		private void SetMenuCommands()
		{
			// File
			m_CommandDictionary[menuItemFileOpen] = m_CommandDictionary[toolBarButtonOpen] = new CommandIPodOpen( this );
			// Each assignment chain registers one command instance under every menu item, context
			// item and toolbar button that triggers it, so they all share its enabled and checked
			// state.
			m_CommandDictionary[menuItemFileSave] = m_CommandDictionary[toolBarButtonSave] = new CommandIPodSave( this );
			m_CommandDictionary[menuItemFileClose] = new CommandIPodClose( this );
			m_CommandDictionary[menuItemExit] = new CommandIPodExit( this );

			// PlayList
			m_CommandDictionary[menuItemPlayListDelete] = m_CommandDictionary[menuItemPlayListDeleteC] = new CommandPlayListDelete( this );
			m_CommandDictionary[menuItemPlayListNew] = m_CommandDictionary[menuItemPlayListNewC] = new CommandPlayListNew( this );
			m_CommandDictionary[menuItemPlayListRename] = m_CommandDictionary[menuItemPlayListRenameC] = new CommandPlayListRename( this );
			// Paste from the song list's context menu is routed to the playlist command and acts
			// on the tree's selected node.
			m_CommandDictionary[menuItemPlayListPaste] = m_CommandDictionary[menuItemPlayListPasteC] = m_CommandDictionary[menuItemSongPasteC] = new CommandPlayListPaste( this );
			m_CommandDictionary[menuItemPlayListImport] = m_CommandDictionary[menuItemPlayListImportC] = m_CommandDictionary[toolBarButtonImport] = new CommandPlayListImport( this );

			// Song
			m_CommandDictionary[menuItemSongDelete] = m_CommandDictionary[menuItemSongDeleteC] = new CommandSongDelete( this );
			m_CommandDictionary[menuItemSongUnlink] = m_CommandDictionary[menuItemSongUnlinkC] = new CommandSongUnlink( this );
			m_CommandDictionary[menuItemSongCopy] = m_CommandDictionary[menuItemSongCopyC] = new CommandSongCopy( this );
			m_CommandDictionary[menuItemSongCopyAsText] = m_CommandDictionary[menuItemSongCopyAsTextC] = new CommandSongCopyAsText( this );
			m_CommandDictionary[menuItemSongSelectAll] = new CommandSongSelectAll( this );
			m_CommandDictionary[menuItemSongScanTagsSelected] = m_CommandDictionary[menuItemSongScanTagsSelectedC] = new CommandSongScan( this );
			m_CommandDictionary[menuItemSongScanTags] = new CommandSongScanAll( this );
			m_CommandDictionary[menuItemSongReorderMode] = m_CommandDictionary[toolBarButtonSongReorderMode] = new CommandSongReorderMode(this);
			m_CommandDictionary[menuItemSongDesort] = new CommandSongDesort(this);

			// Tool
			m_CommandDictionary[menuItemToolOpenTrashCan] = new CommandToolOpenTrashCan(this);
            m_CommandDictionary[menuItemToolOption] = new CommandToolOption( this );
            // Play, stop, pause, next, previous and enqueue each share one instance between the
            // Tool menu and the toolbar, and play and enqueue also appear in the song context
            // menu.
            m_CommandDictionary[menuItemToolPlay] = m_CommandDictionary[toolBarButtonPlay] = m_CommandDictionary[menuItemSongPlayC] = new CommandToolPlay(this);
            m_CommandDictionary[menuItemToolStop] = m_CommandDictionary[toolBarButtonStop] = new CommandToolStop(this);
            m_CommandDictionary[menuItemToolPause] = m_CommandDictionary[toolBarButtonPause] = new CommandToolPause(this);
            m_CommandDictionary[menuItemToolNext] = m_CommandDictionary[toolBarButtonNext] = new CommandToolNext(this);
            m_CommandDictionary[menuItemToolPrev] = m_CommandDictionary[toolBarButtonPrev] = new CommandToolPrev(this);
            m_CommandDictionary[menuItemToolEnqueue] = m_CommandDictionary[toolBarButtonEnqueue] = m_CommandDictionary[menuItemSongEnqueueC] = new CommandToolEnqueue(this);
            m_CommandDictionary[menuItemToolEditTag] = m_CommandDictionary[menuItemSongEditTagC] = new CommandToolEditTagFileExternal(this);

			// Help
			m_CommandDictionary[menuItemHelpAbout] = new CommandHelpAbout( this );
		}


		private void UpdateControlState()
		{
			// The title shows the iPod home, or "非接続" when disconnected, and is bracketed while
			// the SIPC server runs. Example: connected to E:\ with the server running gives
			// "APP_NAME - [E:\]".
			string name = IPodConnected ? XPodDb.IPodHome : "非接続";
			if (XPodSipc.GetServer().IsRunning)
			{
				this.Text = String.Format("{0} - [{1}]", Common.APP_NAME, name);
			}
			else
			{
				this.Text = String.Format("{0} - {1}", Common.APP_NAME, name);
			}

			// アイコンの表示更新
			UpdateToolbarState();
			foreach (ToolBarButton button in this.ToolBar.Buttons)
			{
				IMenuCommand cmd = m_CommandDictionary[button];
				// Separator buttons have no command, so the null test leaves them disabled.
				button.Enabled = cmd != null && cmd.Enabled;
			}
		}
				

		/// <summary>
		/// iPod を閉じます。
		/// </summary>
		private void CloseXPod()
		{
			// Closing takes the command lock and shows a wait cursor.
			SystemLock lockObject = XPodSipc.GetCommandLock();
			try
			{
				Cursor save = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				try
				{
					// The database is closed, then both views drop their references, and shared
					// clipboard content is cleared only if this application put it there.
					if (m_XPodDb != null)
					{
						m_XPodDb.Close();
						m_XPodDb = null;
						PlayListView.XPodDb = null;
						SongView.FolderInfo = null;
						MyClipboard.ClearIfMine();
					}

					// Both events fire even when nothing was open.
					OnXPodDbChanged();
					OnFolderInfoChanged();
				}
				finally
				{
					// Title, toolbar and cursor are restored even if closing failed.
					UpdateControlState();
					Cursor.Current = save;
				}
			}
			finally
			{
				// release application lock
				if (lockObject != null)
				{
					lockObject.Dispose();
				}
			}
		}


		/// <summary>
		/// iPod を開きます
		/// </summary>
		/// <param name="ipodRoot"></param>
		private void OpenXPod(string ipodRoot)
		{
			if (ipodRoot == null)
			{
				throw EF.ArgumentNullException("ipodRoot");
			}

			SystemLock lockObject = XPodSipc.GetCommandLock();
			try
			{
				Cursor save = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				try
				{
					// Any open database is closed first, and Refresh repaints the emptied views
					// before a possibly long load.
					CloseXPod();
					this.Refresh();

					// The database is created from the root path using the configured genre
					// manager and backup count.
					m_XPodDb = XPodDb.CreateDbFromXPod( ipodRoot, INI.Instance.GenreManager, INI.Instance.NumberOfBackups );
					// When no iTunesDB exists the user is asked whether to create one; declining
					// closes the half-built database and returns, and the finally blocks still
					// run.
					if (!m_XPodDb.IsIPodExists && !Common.ConfirmWarning("iTunesDB ファイルが見つかりません。\nファイルを作成してよろしいですか？\n（iPod を復元直後なら OK を押してください）"))
					{
						CloseXPod();
						return;
					}
					// Handlers and encoding, watch, delete and search options are all attached
					// before Open is called.
					m_XPodDb.Progress += new XPodProgressEventHandler(xpod_Progress);
					m_XPodDb.SongPropertyChanged += new XPodSongEventHandler( this.XPod_SongPropertyChanged );
					m_XPodDb.Mp3Id3v1Encoding = INI.Instance.Id3V1Encoding;
					m_XPodDb.Mp3Id3v2NotUnicodeEncoding = INI.Instance.Id3V2NotUnicodeEncoding;
					m_XPodDb.WatchSongFiles = INI.Instance.WatchSongFiles;
					m_XPodDb.DontDeleteFiles = INI.Instance.DontDeleteFiles;
					m_XPodDb.SongFinderOptions = INI.Instance.SongFindOptions;
					// The form is handed to the database as its synchronizing object.
					m_XPodDb.SynchronizingObject = this;
					m_XPodDb.Open();
					// Optional full non-forced rescan on connect, written back only if it changed
					// something.
					if (INI.Instance.RescanTagsOnConnect)
					{
						this.RescanAllTags( false );
						if (!m_XPodDb.Saved)
						{
							m_XPodDb.Write();
						}
					}

					// update const
					INI.Instance.IPodHome = m_XPodDb.IPodHome;

					// view
					PlayListView.XPodDb = m_XPodDb;

					// Listeners are told about the new database once the playlist tree has it.
					OnXPodDbChanged();
				}
				catch (Exception ex)
				{
					// On any failure the form is returned to the disconnected state before the
					// exception propagates to the caller.
					CloseXPod();
					throw ex;
				}
				finally
				{
					UpdateControlState();
					Cursor.Current = save;
				}
			}
			finally
			{
				// release application lock
				if (lockObject != null)
				{
					lockObject.Dispose();
				}
			}
		}


		/// <summary>
		/// iPod への変更を強制的に書き込ます
		/// </summary>
		private void WriteXPod()
		{
			// Saving happens under the command lock and is skipped while disconnected.
			using (XPodSipc.GetCommandLock())
			{
				if (IPodConnected)
				{
					m_XPodDb.Write();
				}
			}
		}


		/// <summary>
		/// フォームを開始します。
		/// </summary>
		private void StartForm()
		{
			// Startup holds the command lock throughout, the same lock CommandHandler takes before
			// posting each command.
			SystemLock lockObject = XPodSipc.GetCommandLock();
			try
			{
				//アプリケーションプロトコルによる接続のあるサーバが終了したイベント時の処理追加
				XPodSipc.GetServer().Started += new EventHandler( SipcServer_StateChanged );
				// Starts and stops of the SIPC server both funnel into SipcServer_StateChanged.
				XPodSipc.GetServer().Stopped += new EventHandler( SipcServer_StateChanged );
				XPodSipc.GetServer().Message += new SipcMessageEventHandler( this.Server_Message );
				// The DDE server and the command thread start only after the event subscriptions
				// are in place.
				MyDdeServer.Start();
				m_CommandHandler.Start();

				// iPod を開く。
				string ipodHome = INI.Instance.IPodHome;
				// The remembered path is tried only if it is non-empty and still exists; a failure
				// is reported and falls through to the folder dialog.
				if( ipodHome.Length > 0 && System.IO.Directory.Exists( ipodHome ) )
				{
					try
					{
						OpenXPod( ipodHome );
					}
					catch( Exception ex )
					{
						Common.Error( ex );
					}
				}

				// iPod に接続されていなければ、ダイアログを出す。
				if( !IPodConnected )
				{
					// iPod を開く
					UiOpenXPod();
				}


				// コマンドラインに起動時のコマンドがあれば実行
				if (m_StartUpCommand != null)
				{
					// The startup command is cleared before it runs, so it executes at most once
					// even if it throws.
					ArgCommand command = m_StartUpCommand;
					m_StartUpCommand = null;
					
					try
					{
						this.ProcessCommand( command );
					}
					catch (Exception ex)
					{
						Common.Error( ex );
					}
				}
			}
			finally
			{
				// Runs last, so the title reflects whatever connection state startup ended in.
				UpdateControlState();

				// release application lock
				if (lockObject != null)
				{
					lockObject.Dispose();
				}
			}
		}

		/// <summary>
		/// アプリケーションの状態を保存する
		/// </summary>
		private void SaveWindowState()
		{
			// The maximized flag and panel width are read before the state is forced back to
			// Normal, since that change alters the bounds.
			INI.Instance.Window[ "maximized" ].Write(
				(this.WindowState == FormWindowState.Maximized) );
			INI.Instance.Window[ "lpanelWidth" ].Write( this.PanelLeft.Width );

			// サイズ
			this.PlayListView.SaveLayout( INI.Instance.PlayListView );
			// Each view stores its own layout in its section of the settings.
			this.SongView.SaveLayout( INI.Instance.SongView );

			// アプリケーションの状態復元のためにいったんノーマルに戻す。
			this.WindowState = FormWindowState.Normal;
			// Normal-state position and client size are stored, matching RestoreWindowState, which
			// assigns ClientSize.
			INI.Instance.Window[ "left" ].Write( this.Left );
			INI.Instance.Window[ "top" ].Write( this.Top );
			INI.Instance.Window[ "width" ].Write( this.ClientSize.Width );
			INI.Instance.Window[ "height" ].Write( this.ClientSize.Height );
		}

		/// <summary>
		/// アプリケーションの状態を復元する
		/// </summary>
		private void RestoreWindowState()
		{
			// Position is clamped to 0 through the working-area size, default 0. Example: a stored
			// left of 3000 on a 1920-wide area becomes 1920; a stored -50 becomes 0.
			this.Left = Math.Max( Math.Min( INI.Instance.Window[ "left" ].GetInt32( 0 ), Screen.PrimaryScreen.WorkingArea.Width ), 0 );
			this.Top = Math.Max( Math.Min( INI.Instance.Window[ "top" ].GetInt32( 0 ), Screen.PrimaryScreen.WorkingArea.Height ), 0 );

			// Missing values default to 200 by 200.
			Size clientSize = new Size(
				INI.Instance.Window[ "width" ].GetInt32( 200 ),
				INI.Instance.Window[ "height" ].GetInt32( 200 ) );
			this.ClientSize = clientSize;
			// Panel width defaults to 100 and is capped at 40 pixels under the client width.
			// Example: client width 200 and a stored 300 give 160.
			this.PanelLeft.Width = Math.Min( INI.Instance.Window[ "lpanelWidth" ].GetInt32( 100 ),
				this.ClientSize.Width - 40 );

			// サイズ
			this.PlayListView.RestoreLayout( INI.Instance.PlayListView );
			this.SongView.RestoreLayout( INI.Instance.SongView );
			// Maximizing comes last, so the normal bounds set above are what the window returns
			// to.
			if ( INI.Instance.Window[ "maximized" ].GetBool( false ) )
				this.WindowState = FormWindowState.Maximized;
	
			this.Refresh();
		}


		#endregion


		#region Event Handler (Form Event)

		/// <summary>
		/// True until the first activation; StartForm is deferred to that point rather than run in
		/// the constructor.
		/// </summary>
		private bool m_FirstActivate = true;
		private void MainForm_Activated(object sender, EventArgs e)
		{
			if (m_FirstActivate)
			{
				m_FirstActivate = false;
				StartForm();
			}

			
			// インポートダイアログ再表示
			if (m_ImportForm != null)
			{
				// Each activation calls SetSeeThrough(true) on an open import window.
				m_ImportForm.SetSeeThrough( true );
			}

			// サーバにいる場合は、復帰
			XPodSipc.StartServer();
			// The DDE server is started again on every activation.
			MyDdeServer.Start();
			this.UpdateControlState();
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Order on exit: close the database, save layout, stop DDE; closing is never cancelled
			// here.
			CloseXPod();
			SaveWindowState();
			MyDdeServer.Stop();
		}

		#endregion

		#region Event Handler (SipcServer)

		private void SipcServer_StateChanged(object sender, EventArgs e)
		{
			UpdateControlState();
			// The DDE server follows the SIPC server's state on each change, after the title is
			// updated.
			if (XPodSipc.GetServer().IsRunning)
			{
				MyDdeServer.Start();
			}
			else
			{
				MyDdeServer.Stop();
			}
		}

		#endregion

		#region UI Handler (MainForm/iPod)

		/// <summary>
		/// iPodを閉じるかどうかを聞く
		/// </summary>
		/// <returns>閉じたら true</returns>
		private bool UiCloseXPod()
		{
			// 現在開いている iPod を聞く
			if( IPodConnected )
			{
				// Closes only if the user confirms.
				if( Common.Confirm( "iPod から切断しますか？" ) )
				{
					CloseXPod();
				}
			}

			// True when no database remains open, including when none was open to begin with.
			return !IPodConnected;
		}

		/// <summary>
		/// iPodを開くかどうかを聞く
		/// </summary>
		private void UiOpenXPod()
		{
			// Directory-only browser without a new-folder button; Cancel leaves everything
			// unchanged.
			WinUtil.ShellFolderBrowser dlg = new WinUtil.ShellFolderBrowser();
			dlg.BrowseFlags = WinUtil.BrowseFlags.ReturnOnlyFSDirs | WinUtil.BrowseFlags.NoNewFolderButton;
			dlg.Title = "iPod のルートディレクトリを指定して下さい";
		
			bool ok = dlg.ShowDialog(this);
			if( ok )
			{
				string path = dlg.FolderPath;
				try
				{
					// A failed open is reported, and OpenXPod has already returned to the
					// disconnected state.
					OpenXPod( path );
				}
				catch( Exception ex )
				{
					Common.Error( ex );
				}
			}
		}

		/// <summary>
		/// プレイリストの名前を変更します。
		/// </summary>
		private bool UiRenamePlayList( PlayList list, string newName )
		{
			// If setting the name throws, the error is shown and false tells the caller the rename
			// did not happen.
			try
			{
				list.Name = newName;
				return true;
			}
			catch( Exception ex )
			{
				Common.Error( ex );
				return false;
			}
		}

		#endregion

		#region Event Handler (Application)

		private void Application_Idle(object sender, EventArgs e)
		{
			// Selection events only set a flag, so many rapid changes lead to one status and
			// toolbar update when the application goes idle.
			if (m_SelectedSongChanged)
			{
				m_SelectedSongChanged = false;
				UpdateSongStatus();
				UpdateControlState();
				UpdateToolbarState();
			}
		}

		#endregion

		#region ステータスバー

		private void SetProgress(int position, int total)
		{
			// Zero or negative totals clear the panel. Example: position 1234 of 5678 shows
			// "(1,234 / 5,678)", with the culture's group separator.
			if (total > 0)
			{
				statusBarPanelProgress.Text = String.Format("({0:#,##0} / {1:#,##0})", position, total);
			}
			else
			{
				statusBarPanelProgress.Text = "";
			}
		}

		private void ProgressToStatusBar(XPodProgressEventArgs e)
		{
			SetProgress( e.Position, e.Total );
			statusBarPanelMessage.Text = e.Status;
		}

		private void UpdatePlayListStatus()
		{
			// Empty text when the selected node has no folder.
			FolderInfo folderInfo = PlayListView.GetFolderInfo(PlayListView.SelectedNode);
			if (folderInfo == null)
			{
				statusBarPanelPlayList.Text = "";
				return;
			}
			statusBarPanelPlayList.Text = folderInfo.Name;
		}

		/// <summary>
		/// Durations are summed, whole hours come from TotalHours and minutes and seconds from the
		/// remainder. Example: 3,725,400 ms gives "1時間2分5秒"; 185,000 ms gives "3分5秒"; null gives
		/// ""; an empty array gives "0分0秒".
		/// </summary>
		private string GetTime(SongInfo[] songInfos)
		{
			if (songInfos == null)
			{
				return "";
			}

			TimeSpan ts = new TimeSpan();
			foreach (SongInfo info in songInfos)
			{
				int ms = info.Song.DurationInMilliSeconds;
				// Each duration is added as milliseconds; TimeSpan arithmetic carries into larger
				// units.
				ts += new TimeSpan(0,0,0,0,ms);
			}

			System.Text.StringBuilder result = new System.Text.StringBuilder();

			int hour = 0;
			hour = (int)ts.TotalHours;
			if (hour > 0)
			{
				result.Append(hour.ToString());
				result.Append("時間");
			}

			int minute = 0;
			minute = ts.Minutes;
			result.Append(minute.ToString());
			result.Append("分");
		
			int second = 0;
			second = ts.Seconds;
			result.Append(second.ToString());
			result.Append("秒");

			return result.ToString();
		}

		/// <summary>
		/// Per-song int sizes are summed into a long, so a large library's total cannot overflow an
		/// int; null yields 0.
		/// </summary>
		private long GetSize(SongInfo[] songInfos)
		{
			if (songInfos == null)
			{
				return 0;
			}

			long size = 0;
			foreach (SongInfo info in songInfos)
			{
				int temp = info.Song.FileSize;
				size += temp;
			}
			return size;
		}

		private void UpdateSongStatus()
		{
			// Three cases: nothing selected shows totals for the whole list, several selected show
			// count and time, and one selected shows its details.
			int selectedCount = SongView.SelectedItems.Count;

			if (selectedCount == 0)
			{
				if (SongView.Items.Count == 0)
				{
					statusBarPanelSong.Text = "";
				}
				else
				{
					SongInfo[] sis = SongView.SongInfos;
					// Example: two songs of 5,242,880 bytes in total show "2 曲  <time>  5.0 MB".
					statusBarPanelSong.Text = String.Format("{0:#,##0} 曲  {1}  {2:#,##0.0} MB",
						sis.Length,
						GetTime(sis),
						((double)GetSize(sis) / 1024.0 / 1024.0));
				}
			}
			else if (selectedCount > 1)
			{
				// The multi-selection summary shows count and total time but no size.
				statusBarPanelSong.Text = String.Format("{0:#,##0} 曲を選択中 {1}",
					selectedCount,
					GetTime(SongView.GetSelectedSongInfos()));
			}
			else
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
				// Artist and album are added only when non-empty, and the year only when positive.
				// Example: title "A", empty artist, album "B", year 1999 give "A / B / 1999年".
				ISong song = SongView.GetSelectedSongInfos()[0].Song;

				// Title
				sb.Append( song.Title );

				// Artist
				if (song.Artist.Length > 0)
				{
					sb.Append( " / " );
					sb.Append( song.Artist );
				}

				// Album
				if (song.Album.Length > 0)
				{
					sb.Append( " / " );
					sb.Append( song.Album );
				}

				// Year
				if (song.Year > 0)
				{
					sb.Append( " / " );
					sb.Append( song.Year );
					sb.Append( '年' );
				}

				statusBarPanelSong.Text = sb.ToString();
			}
		}

		#endregion

		#region Event Handler (PlayList Control_

		private void PlayListView_SelectedPlayListContentChanged(object sender, SimplePlayListEventArgs e)
		{
			// The song list reloads only when the changed folder is the one it shows; the tree is
			// refreshed either way.
			if (SongView.FolderInfo == e.FolderInfo)
			{
				SongView.UpdateSongs();
			}
			PlayListView.RefreshAllNodes();
		}

		#endregion

		#region Event Handler (XPod Control)

		private void xpod_Progress(object sender, XPodProgressEventArgs e)
		{
			ProgressToStatusBar(e);
		}

        private void XPod_SongPropertyChanged(object sender, XPodSongEventArgs e)
        {
            // Each notification starts the timer and resets its 1000 ms interval, which restarts
            // the countdown; changes arriving less than a second apart thus produce one refresh
            // about a second after the last.
            m_SongChangeTimer.Start();
            m_SongChangeTimer.Interval = 1000; // 今は1秒にしている。

            m_SongChangeTimer.Start();
        }

        /// <summary>
        /// Because of the synchronizing object, this runs on the form's thread.
        /// </summary>
        private void SongChangeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Cursor save = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            this.statusBarPanelMessage.Text = "ファイルの更新を反映しています...";
            try
            {
                // Tag変更があると、今の所無条件に、全ての曲を再表示している。
                foreach (ListViewItem item in this.SongView.Items)
                {
                    // Every visible row is redrawn, not only the rows that changed.
                    this.SongView.RefreshItem(item);
                }

                // The refreshed data is then written to the iPod, under the command lock.
                this.WriteXPod(); 
            }
            finally
            {
                // The message and cursor are restored even if the refresh or the write throws.
                this.statusBarPanelMessage.Text = "";
                Cursor.Current = save;
            }
        }

		#endregion

		#region Event Handler (SongView Control)

		/// <summary>
		/// 表示されている曲名が変更された
		/// </summary>			
		private void SongView_ContentChanged(object sender, SimplePlayListEventArgs e)
		{
			PlayListView.RefreshAllNodes();
		}

		#endregion

		#region Event Handler (PlayListView Control)

		/// <summary>
		/// プレイリストが選択された
		/// </summary>
		private void PlayListView_SelectedPlayListChanged(object sender, SimplePlayListEventArgs e)
		{
			// Order: status text, then the song list's folder, then toolbar state, and finally
			// FolderInfoChanged listeners.
			UpdatePlayListStatus();

			SongView.FolderInfo = e.FolderInfo;
			UpdateControlState();
			OnFolderInfoChanged();
		}

		#endregion

		#region Import Form

		private void ShowImportForm()
		{
			// Throws rather than opening while disconnected; DoMenuCommand and ProcessCommand
			// report the error.
			if (!IPodConnected)
			{
				throw new AppInvalidOperationException("iPod に接続されていないため、インポートはできません");
			}

			// An existing window is shown again instead of creating a second one.
			if (m_ImportForm != null)
			{
				m_ImportForm.Show();
				return;
			}

			// 選択フォルダ
			FolderInfo folderInfo = PlayListView.GetFolderInfo(PlayListView.SelectedNode);

			m_ImportForm = new ImportForm();
			m_ImportForm.Target = this;
			m_ImportForm.Target = this;
			m_ImportForm.AfterImport += new EventHandler(ImportForm_AfterImport);
			m_ImportForm.Closed += new EventHandler(ImportForm_Close);
			m_ImportForm.Show();
			// As an owned form the import window stays above the main window and is minimized and
			// closed along with it.
			this.AddOwnedForm(m_ImportForm);
		}

		private void ImportForm_Close(object sender, EventArgs e)
		{
			// Ownership is removed and the field cleared, so the next ShowImportForm builds a
			// fresh window.
			this.RemoveOwnedForm(m_ImportForm);
			m_ImportForm = null;
		}

		#endregion


		#region Import Form Event

		#region SongView のイベントハンドラ

		private void SongView_BeforeDeleteSongs(object sender, SongsDeleteEventArgs e)
		{
			FolderInfo folderInfo = e.FolderInfo;

			// とりあえず、メッセージはいっしょにする。
			if (!Common.ConfirmWarning("iPod から選択した曲を完全に削除します。よろしいですか？"))
			{
				// Declining the warning cancels the deletion.
				e.Cancel = true;
			}
		}


		private void SongView_AfterDeleteSongs(object sender, SongsDeleteEventArgs e)
		{
			PlayListView.RefreshAllNodes();
		}

		private void SongView_BeforeUnlinkSongs(object sender, SongsDeleteEventArgs e)
		{
			FolderInfo folderInfo = e.FolderInfo;

			// Unlinking uses a plain confirmation rather than a warning; declining cancels it.
			if (!Common.Confirm("プレイリストから選択した曲を削除します。よろしいですか？"))
			{
				e.Cancel = true;
			}
		}

		private void SongView_AfterUnlinkSongs(object sender, SongsDeleteEventArgs e)
		{
			PlayListView.RefreshAllNodes();
		}

		/// <summary>
		/// Set by selection events and cleared by Application_Idle, both on the UI thread.
		/// </summary>
		bool m_SelectedSongChanged = false;
		private void SongView_SelectedSongChanged(object sender, SimplePlayListEventArgs e)
		{
			m_SelectedSongChanged = true;
		}

		#endregion

		#endregion

		#region Event handler (ImportForm)

		private void RescanAllTags(bool force)
		{
			// The song collection is copied into an array, so the scanner works on a fixed list.
			ISong[] songs = new ISong[XPodDb.Songs.Count];
			for (int i = 0; i < songs.Length; i++)
			{
				songs[i] = XPodDb.Songs[ i ];
			}

			TagScanner scanner = new TagScanner(songs, force);
			FormProcessing.Start(this, scanner);
		}
        private void RescanTags(SongInfo[] songInfos, bool force)
		{
			// Only the song objects behind the selected rows are scanned.
			ISong[] songs = new ISong[songInfos.Length];
			for (int i = 0; i < songs.Length; i++)
			{
				songs[i] = songInfos[i].Song;
			}
			TagScanner scanner = new TagScanner(songs, force);
			FormProcessing.Start(this, scanner);
		}

		private void PlayListView_StatusMessage(object sender, MessageEventArgs e)
		{
			statusBarPanelMessage.Text = e.Message;
		}

		private void SongView_StatusMessage(object sender, MessageEventArgs e)
		{
			statusBarPanelMessage.Text = e.Message;
		}

		/// <summary>
		/// After an import both the tree and the song list are redrawn.
		/// </summary>
		private void ImportForm_AfterImport(object sender, EventArgs e)
		{
			PlayListView.RefreshAllNodes();
			SongView.UpdateSongs();
		}

		#endregion

		#region キー押下イベント

		/// <summary>
		/// KeyPreview is on, so Enter reaches this handler before the focused control: Ctrl+Enter
		/// enqueues, plain Enter plays, and the key is marked handled either way.
		/// </summary>
		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Enter :
				{
					if (e.Control)
					{
						// キューに入れる
						Enqueue();
					}
					else
					{
						// 再生
						Play();
					}
					e.Handled = true;
					break;
				}

				default :
				{
					break;
				}
			}
		}

		private void PlayListView_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Delete :
				{
					// Handled is true only when the delete command exists and is enabled.
					e.Handled = DoMenuCommand( menuItemPlayListDelete );
					break;
				}
			}
		}

		private void SongView_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Delete :
				{
					e.Handled = false;
					// Delete without Shift tries unlinking first; with Shift, or when unlinking is
					// unavailable, it falls back to deleting the files. Example: Shift+Delete
					// skips straight to file deletion.
					if (!e.Shift)
					{
						e.Handled = DoMenuCommand( menuItemSongUnlink );	// Unlink
					}
					if (!e.Handled)
					{
						e.Handled = DoMenuCommand( menuItemSongDelete );
					}

					break;
				}
			}
		}

		private void SongView_SongReorderModeChanged(object sender, EventArgs e)
		{
			UpdateControlState();
		}

		#endregion

		#region Event Handler（ダブルクリック）

		private void SongView_DoubleClick(object sender, EventArgs e)
		{
			// The setting picks the default double-click action and Ctrl inverts it. Example: with
			// enqueue-on-double-click set, Ctrl+double-click plays.
			bool enqueue = INI.Instance.PlayerFactory.EnqueueOnDoubleClick;

			// 修飾子CTRLキーを加味して再生/キューを決定する。
			if((ModifierKeys & Keys.Control) != 0){
				enqueue = !enqueue;
			}

			if (enqueue)
			{
				// キューに入れる
				Enqueue();
			}
			else
			{
				// 再生
				Play();
			}
		}

		#endregion

		#region Tool Menu Command Execute Method

		private void Play()
		{
			try
			{
				// A fresh command object runs without any Enabled check; its DoCommand checks the
				// player and selection itself.
				new CommandToolPlay(this).DoCommand();
			}
			catch (Exception ex)
			{
				Common.Error(ex);
			}
		}

		private void Enqueue()
		{
			try
			{
				// Same pattern as Play: a fresh enqueue command, errors reported.
				new CommandToolEnqueue(this).DoCommand();
			}
			catch (Exception ex)
			{
				Common.Error(ex);
			}
		}

		#endregion

		#region Popup Event


		private void MenuPopup(object sender, EventArgs e)
		{
			// Applied to the children of whichever menu popped up, including context menus;
			// unregistered items such as separators end up disabled and unchecked.
			foreach (MenuItem d in ((Menu)sender).MenuItems)
			{
				IMenuCommand cmd = m_CommandDictionary[d];
				d.Enabled = cmd != null && cmd.Enabled;
				d.Checked = cmd != null && cmd.Checked;
			}
		}

		private void UpdateToolbarState()
		{
			foreach (ToolBarButton d in this.ToolBar.Buttons)
			{
				IMenuCommand cmd = m_CommandDictionary[d];
				d.Enabled = cmd != null && cmd.Enabled;
				// Pushed mirrors Checked, so the reorder button looks pressed while reorder mode
				// is on.
				d.Pushed = cmd != null && cmd.Checked;
			}
		}

		private void MenuDoCommand(object sender, EventArgs e)
		{
			DoMenuCommand(sender);
		}

		private void ToolBarDoCommand(object sender, ToolBarButtonClickEventArgs e)
		{
			DoMenuCommand(e.Button);
		}

		private bool DoMenuCommand(object menuItem)
		{
			// Returns false when the object has no command or the command is disabled.
			IMenuCommand cmd = m_CommandDictionary[menuItem];
			if (cmd == null || !cmd.Enabled)
			{
				return false;
			}

			try
			{
				try
				{
					statusBarPanelMessage.Text = "コマンド実行中...";
					// The status bar shows a running message during the command and is cleared
					// even if it throws.
					cmd.DoCommand();
				}
				finally
				{
					statusBarPanelMessage.Text = "";
				}
			}
			catch (Exception ex)
			{
				Common.Error(ex);
			}

			// True whenever the command was attempted, even if it failed; key handlers use this as
			// Handled.
			return true;
		}

		#endregion

		private void menuItem15_Click(object sender, EventArgs e)
		{
			// Hidden test menu item; opens the export window modally.
			ExportForm form = new ExportForm();
			form.ShowDialog(this);
		}

		private void MyDdeServer_Connect(object sender, DdeConnectEventArgs e)
		{
			// Connections are accepted only for the "system" topic, compared case-insensitively.
			e.Allow = ( String.Compare( e.Topic, DDE_TOPIC, true ) == 0 );
		}

		private void MyDdeServer_Execute(object sender, DdeExecuteEventArgs e)
		{
			// The result stays Busy unless parsing succeeds; a parse error is reported and the
			// request is not acknowledged.
			e.Result = DdeExecuteEventArgs.Results.Busy;

			if( String.Compare( e.Topic, DDE_TOPIC, true ) == 0 )
			{
				try
				{
					DdeCommandProcessor processor = new DdeCommandProcessor(this);
					DdeCommandParser.Parse( e.Command, new DdeCommandParser.Action( processor.DdeAction ) );

					// ステータスを更新する。
					e.Result = DdeExecuteEventArgs.Results.Ack;

					// The form takes focus once the request is acknowledged.
					this.Focus();

					// コマンドを実行する。
					foreach (ArgCommand command in processor.GetCommands())
					{
						// Commands are queued rather than run inline, so the DDE call returns
						// without waiting for them.
						m_CommandHandler.Enqueue( command );
					}
				}
				catch (Exception ex)
				{
					Common.Error( ex );
				}
			}
		}

	}
}
