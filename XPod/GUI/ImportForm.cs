/*
 * A window for collecting music files and sending the chosen ones to the iPod or to a playlist.
 * Dropped paths are kept and then picked up by a one-tick timer, which calls Search. Search
 * expands each path with FileFinder and then runs AddFileProcessing, which marshals every accepted
 * file back to AddItem to become a list row tagged with a TagItem. Selected rows are packed into a
 * DataObject by MakeDataObject, both for dragging out and for DoImport, which hands them to a
 * FolderInfo accepter taken from the Target. Target must be assigned before the form loads, and
 * UpdateControlState recomputes every enabled flag from the Target's database, the row count and
 * the selection.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;

using Britero;
using Britero.Lib;
using Britero.Lib.Mp3.Info;
using Britero.Lib.Collections.Iter;


using XPod.Core;  
using XPod.GUI.Lib;
using XPod.GUI.Ini;

namespace XPod.GUI
{
	/// <summary>
	/// Each ListView row carries its TagItem in Tag, and the comparers, selection helpers and
	/// GetSelectedFiles all read row data from there.
	/// </summary>
	public class ImportForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView ListViewFiles;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader ColumnHeader2;
		private System.Windows.Forms.ColumnHeader ColumnHeader3;
		private System.Windows.Forms.ColumnHeader ColumnHeader1;
		private System.Windows.Forms.ColumnHeader ColumnHeader5;
		private System.Windows.Forms.ColumnHeader ColumnHeader4;
		private System.Windows.Forms.ColumnHeader ColumnHeader6;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel StatusBarPanel;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItemImport;
		private System.Windows.Forms.MenuItem menuItemImportExit;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemEdit;
		private System.Windows.Forms.MenuItem menuItemEditSelectAll;
		private System.Windows.Forms.MenuItem menuItemEditClearItems;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemEditDeselectAll;
		private System.Windows.Forms.ImageList imageList2;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.MenuItem menuItemEditDelete;
		private System.Windows.Forms.MenuItem menuItemEditSelectAllSongs;
		private System.Windows.Forms.ColumnHeader ColumnHeader7;
		private System.Windows.Forms.Timer TimerDrop;
		private System.Windows.Forms.MenuItem menuItemImportOption;
		private System.Windows.Forms.ToolBarButton toolBarButtonImportToPlayList;
		private System.Windows.Forms.MenuItem menuItemImportToPlayList;
		private System.Windows.Forms.MenuItem menuItemImportToIPod;
		private System.Windows.Forms.ToolBarButton toolBarButtonImportToIPod;
		private System.Windows.Forms.ColumnHeader columnHeader8;
		private System.Windows.Forms.MenuItem menuItemEditDesort;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButtonDesort;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton toolBarButtonPlay;
		private System.Windows.Forms.ToolBarButton toolBarButtonEnqueue;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// InitializeComponent has to run before MyInit, because UpdateControlState sets properties
		/// on the controls it creates.
		/// </summary>
		public ImportForm()
		{
			//
			// Windows Form デザイナ サポートに必要です。
			//
			InitializeComponent();

			this.MyInit();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Application.Idle is a static event, so the handler is removed here; otherwise it
			// would keep the form reachable and keep firing after disposal.
			if (disposing)
			{
				Application.Idle -= new EventHandler(Application_Idle);
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImportForm));
			this.ListViewFiles = new System.Windows.Forms.ListView();
			this.ColumnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.StatusBarPanel = new System.Windows.Forms.StatusBarPanel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemImport = new System.Windows.Forms.MenuItem();
			this.menuItemImportToPlayList = new System.Windows.Forms.MenuItem();
			this.menuItemImportToIPod = new System.Windows.Forms.MenuItem();
			this.menuItemImportOption = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemImportExit = new System.Windows.Forms.MenuItem();
			this.menuItemEdit = new System.Windows.Forms.MenuItem();
			this.menuItemEditDelete = new System.Windows.Forms.MenuItem();
			this.menuItemEditClearItems = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemEditSelectAllSongs = new System.Windows.Forms.MenuItem();
			this.menuItemEditSelectAll = new System.Windows.Forms.MenuItem();
			this.menuItemEditDeselectAll = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemEditDesort = new System.Windows.Forms.MenuItem();
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarButtonImportToPlayList = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonImportToIPod = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonDesort = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonPlay = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonEnqueue = new System.Windows.Forms.ToolBarButton();
			this.TimerDrop = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.StatusBarPanel)).BeginInit();
			this.SuspendLayout();
			// 
			// ListViewFiles
			// 
			this.ListViewFiles.AllowDrop = true;
			this.ListViewFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.ColumnHeader1,
																							this.ColumnHeader2,
																							this.ColumnHeader7,
																							this.ColumnHeader3,
																							this.ColumnHeader4,
																							this.ColumnHeader5,
																							this.ColumnHeader6,
																							this.columnHeader8});
			this.ListViewFiles.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ListViewFiles.FullRowSelect = true;
			this.ListViewFiles.HideSelection = false;
			this.ListViewFiles.Location = new System.Drawing.Point(0, 23);
			this.ListViewFiles.Name = "ListViewFiles";
			this.ListViewFiles.Size = new System.Drawing.Size(544, 312);
			this.ListViewFiles.SmallImageList = this.imageList1;
			this.ListViewFiles.TabIndex = 1;
			this.ListViewFiles.View = System.Windows.Forms.View.Details;
			this.ListViewFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ListViewFiles_KeyDown);
			this.ListViewFiles.DoubleClick += new System.EventHandler(this.ListViewFiles_DoubleClick);
			this.ListViewFiles.DragDrop += new System.Windows.Forms.DragEventHandler(this.ListViewFiles_DragDrop);
			this.ListViewFiles.DragEnter += new System.Windows.Forms.DragEventHandler(this.ListViewFiles_DragEnter);
			this.ListViewFiles.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListViewFiles_ColumnClick);
			this.ListViewFiles.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ListViewFiles_ItemDrag);
			this.ListViewFiles.SelectedIndexChanged += new System.EventHandler(this.ListViewFiles_SelectedIndexChanged);
			// 
			// ColumnHeader1
			// 
			this.ColumnHeader1.Text = "ディレクトリ";
			// 
			// ColumnHeader2
			// 
			this.ColumnHeader2.Text = "ファイル名";
			// 
			// ColumnHeader7
			// 
			this.ColumnHeader7.Text = "ファイルサイズ";
			this.ColumnHeader7.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// ColumnHeader3
			// 
			this.ColumnHeader3.Text = "タイトル";
			// 
			// ColumnHeader4
			// 
			this.ColumnHeader4.Text = "アーティスト";
			// 
			// ColumnHeader5
			// 
			this.ColumnHeader5.Text = "アルバム";
			// 
			// ColumnHeader6
			// 
			this.ColumnHeader6.Text = "トラック";
			this.ColumnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "年";
			this.columnHeader8.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 335);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.StatusBarPanel});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(544, 22);
			this.statusBar1.TabIndex = 2;
			// 
			// StatusBarPanel
			// 
			this.StatusBarPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.StatusBarPanel.Width = 528;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemImport,
																					  this.menuItemEdit});
			// 
			// menuItemImport
			// 
			this.menuItemImport.Index = 0;
			this.menuItemImport.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItemImportToPlayList,
																						   this.menuItemImportToIPod,
																						   this.menuItemImportOption,
																						   this.menuItem3,
																						   this.menuItemImportExit});
			this.menuItemImport.Text = "インポート(&I)";
			// 
			// menuItemImportToPlayList
			// 
			this.menuItemImportToPlayList.Index = 0;
			this.menuItemImportToPlayList.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
			this.menuItemImportToPlayList.Text = "プレイリストへ転送(&I)";
			this.menuItemImportToPlayList.Click += new System.EventHandler(this.menuItemImportDo_Click);
			// 
			// menuItemImportToIPod
			// 
			this.menuItemImportToIPod.Index = 1;
			this.menuItemImportToIPod.Text = "iPod へ転送(&P)";
			this.menuItemImportToIPod.Click += new System.EventHandler(this.menuItemImportToIPod_Click);
			// 
			// menuItemImportOption
			// 
			this.menuItemImportOption.Index = 2;
			this.menuItemImportOption.Text = "オプション(&O)...";
			this.menuItemImportOption.Click += new System.EventHandler(this.menuItemImportOption_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "-";
			// 
			// menuItemImportExit
			// 
			this.menuItemImportExit.Index = 4;
			this.menuItemImportExit.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuItemImportExit.Text = "インポート終了(&X)";
			this.menuItemImportExit.Click += new System.EventHandler(this.menuItemImportExit_Click);
			// 
			// menuItemEdit
			// 
			this.menuItemEdit.Index = 1;
			this.menuItemEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemEditDelete,
																						 this.menuItemEditClearItems,
																						 this.menuItem4,
																						 this.menuItemEditSelectAllSongs,
																						 this.menuItemEditSelectAll,
																						 this.menuItemEditDeselectAll,
																						 this.menuItem2,
																						 this.menuItemEditDesort});
			this.menuItemEdit.Text = "編集(&E)";
			// 
			// menuItemEditDelete
			// 
			this.menuItemEditDelete.Index = 0;
			this.menuItemEditDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.menuItemEditDelete.Text = "削除(&D)";
			this.menuItemEditDelete.Click += new System.EventHandler(this.menuItemEditDelete_Click);
			// 
			// menuItemEditClearItems
			// 
			this.menuItemEditClearItems.Index = 1;
			this.menuItemEditClearItems.Text = "リストのクリア(&C)";
			this.menuItemEditClearItems.Click += new System.EventHandler(this.menuItemEditClearItems_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "-";
			// 
			// menuItemEditSelectAllSongs
			// 
			this.menuItemEditSelectAllSongs.Index = 3;
			this.menuItemEditSelectAllSongs.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemEditSelectAllSongs.Text = "曲ファイルを全て選択(&S)";
			this.menuItemEditSelectAllSongs.Click += new System.EventHandler(this.menuItemEditSelectAllSongs_Click);
			// 
			// menuItemEditSelectAll
			// 
			this.menuItemEditSelectAll.Index = 4;
			this.menuItemEditSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.menuItemEditSelectAll.Text = "全て選択(&A)";
			this.menuItemEditSelectAll.Click += new System.EventHandler(this.menuItemEditSelectAll_Click);
			// 
			// menuItemEditDeselectAll
			// 
			this.menuItemEditDeselectAll.Index = 5;
			this.menuItemEditDeselectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.menuItemEditDeselectAll.Text = "全て選択解除(&L)";
			this.menuItemEditDeselectAll.Click += new System.EventHandler(this.menuItemEditDeselectAll_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 6;
			this.menuItem2.Text = "-";
			// 
			// menuItemEditDesort
			// 
			this.menuItemEditDesort.Index = 7;
			this.menuItemEditDesort.Text = "ソート解除(&O)";
			this.menuItemEditDesort.Click += new System.EventHandler(this.menuItemEditDesort_Click);
			// 
			// imageList2
			// 
			this.imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonImportToPlayList,
																						this.toolBarButtonImportToIPod,
																						this.toolBarButton1,
																						this.toolBarButtonDesort,
																						this.toolBarButton2,
																						this.toolBarButtonPlay,
																						this.toolBarButtonEnqueue});
			this.toolBar1.Divider = false;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList2;
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(544, 23);
			this.toolBar1.TabIndex = 3;
			this.toolBar1.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButtonImportToPlayList
			// 
			this.toolBarButtonImportToPlayList.ImageIndex = 3;
			this.toolBarButtonImportToPlayList.ToolTipText = "選択しているプレイリストに転送します。";
			// 
			// toolBarButtonImportToIPod
			// 
			this.toolBarButtonImportToIPod.ImageIndex = 2;
			this.toolBarButtonImportToIPod.ToolTipText = "プレイリストには入れずに iPod に転送します。";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButtonDesort
			// 
			this.toolBarButtonDesort.ImageIndex = 4;
			this.toolBarButtonDesort.ToolTipText = "ソートを解除します。";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarButtonPlay
			// 
			this.toolBarButtonPlay.ImageIndex = 6;
			this.toolBarButtonPlay.ToolTipText = "（再生アプリで）再生します。Enterキーでも。";
			// 
			// toolBarButtonEnqueue
			// 
			this.toolBarButtonEnqueue.ImageIndex = 10;
			this.toolBarButtonEnqueue.ToolTipText = "（再生アプリの）キューに追加します。CTRL+Enter キーでも。";
			// 
			// TimerDrop
			// 
			this.TimerDrop.Interval = 1;
			this.TimerDrop.Tick += new System.EventHandler(this.TimerDrop_Tick);
			// 
			// ImportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(544, 357);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.ListViewFiles,
																		  this.toolBar1,
																		  this.statusBar1});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(150, 150);
			this.Name = "ImportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "インポート";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ImportForm_Closing);
			this.Load += new System.EventHandler(this.ImportForm_Load);
			this.Activated += new System.EventHandler(this.ImportForm_Activated);
			((System.ComponentModel.ISupportInitialize)(this.StatusBarPanel)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Raised by the Target; when its database goes away, UpdateControlState also empties the
		/// list and disables dropping.
		/// </summary>
		private void Target_XPodDbChanged(object sender, EventArgs e)
		{
			this.UpdateControlState();
		}


		/// <summary>
		/// Registers the idle hook that applies deferred selection changes, then sets the initial
		/// control state, which is fully disabled while m_Target is still null.
		/// </summary>
		private void MyInit()
		{
			Application.Idle += new EventHandler(Application_Idle);

			UpdateControlState();
		}


		/// <summary>
		/// The maximized flag is written first and the form is then set to Normal, so that the
		/// Left, Top and ClientSize saved below are the normal bounds and not the maximized screen
		/// area. Column widths are saved under keys listViewFilesWidth0 to listViewFilesWidth7, one
		/// per column index.
		/// </summary>
		private void SaveWindowState()
		{
			// ウィンドウの状態を初期化して
			((IIniValue)INI.Instance.Import["maximized"]).Write(this.WindowState == FormWindowState.Maximized);
			WindowState = FormWindowState.Normal;

			// サイズを保存
			((IIniValue)INI.Instance.Import["left"]).Write(this.Left);
			((IIniValue)INI.Instance.Import["top"]).Write(this.Top);
			((IIniValue)INI.Instance.Import["width"]).Write(this.ClientSize.Width);
			((IIniValue)INI.Instance.Import["height"]).Write(this.ClientSize.Height);

			for (int i = 0; i < this.ListViewFiles.Columns.Count; i++)
				((IIniValue)INI.Instance.Import["listViewFilesWidth" + i]).Write(this.ListViewFiles.Columns[i].Width);
		}

		/// <summary>
		/// Position is clamped into the primary screen's working-area size, so a saved left of -50
		/// becomes 0. Missing values default to position 0,0, a 200x200 client area and 40-pixel
		/// columns. Maximized is applied last, so restoring the window later returns to the saved
		/// normal bounds.
		/// </summary>
		private void RestoreWindowState()
		{
			// サイズを元に戻して (画面サイズ以上・以外は調整)
			Left = Math.Max(Math.Min(((IIniValue)INI.Instance.Import["left"]).GetInt32(0), 
				Screen.PrimaryScreen.WorkingArea.Width), 0);
			Top = Math.Max(Math.Min(((IIniValue)INI.Instance.Import["top"]).GetInt32(0), 
				Screen.PrimaryScreen.WorkingArea.Height), 0);

			Size client_size = new Size(((IIniValue)INI.Instance.Import["width"]).GetInt32(200), ((IIniValue)INI.Instance.Import["height"]).GetInt32(200));
			ClientSize = client_size;

			for (int i = 0; i < this.ListViewFiles.Columns.Count; i++)
				ListViewFiles.Columns[i].Width = ((IIniValue)INI.Instance.Import["listViewFilesWidth" + i]).GetInt32(40);
			if (((IIniValue)INI.Instance.Import["maximized"]).GetBool(false))
				WindowState = FormWindowState.Maximized;

			this.Refresh();
		}

		/// <summary>
		/// SelectedIndexChanged can fire once per item, for example in SelectAll, so it only sets a
		/// flag, and the refresh runs once here when the message queue goes idle.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if (m_SelectedChanged)
			{
				m_SelectedChanged = false;
				// トラックの選択状態が変わったら、ボタンの状態を表示し直す
				// (つまり、選択中のトラックが表示に反映される)
				this.UpdateControlState();
			}
		}


		/// <summary>
		/// Without a connected database everything is disabled and the list is cleared. Otherwise
		/// the flags follow the counts: both import commands need a selection, the playlist import
		/// also needs the current folder to accept files, and "undo sort" needs rows plus an active
		/// sort column.
		/// </summary>
		private void UpdateControlState()
		{
			// Xpod は繋がってるかな
			if (this.m_Target == null || this.m_Target.XPodDb == null)
			{
				this.StatusBarPanel.Text = "メイン画面で iPod に接続して下さい。";
				// 無効にする項目
				this.menuItemImportToPlayList.Enabled = this.toolBarButtonImportToPlayList.Enabled = false;
				this.menuItemImportToIPod.Enabled = this.toolBarButtonImportToIPod.Enabled = false;
				this.menuItemEditDelete.Enabled = false;
				this.menuItemEditClearItems.Enabled = false;
				this.menuItemEditDeselectAll.Enabled = false;
				this.menuItemEditSelectAll.Enabled = false;
				this.menuItemEditSelectAllSongs.Enabled = false;
				this.toolBarButtonDesort.Enabled = this.menuItemEditDesort.Enabled = false;

				this.ListViewFiles.AllowDrop = false;

				// リストも空に
				this.ListViewFiles.Items.Clear();
				return;
			}

			// リストの数と選択ファイル数
			int count_item = this.ListViewFiles.Items.Count;
			int count_selected = this.ListViewFiles.SelectedItems.Count;

			FolderInfo fi = m_Target.CurrentFolderInfo;
			// cur is false when no folder is current, so playlist import stays off while iPod
			// import still works.
			bool cur = fi != null && fi.FileAcceptable;

			// 設定状態反映
			this.menuItemImportToPlayList.Enabled = this.toolBarButtonImportToPlayList.Enabled = 
				cur && count_selected > 0;
			this.menuItemImportToIPod.Enabled = this.toolBarButtonImportToIPod.Enabled = count_selected > 0;
			this.menuItemEditDelete.Enabled = count_selected > 0;
			this.menuItemEditClearItems.Enabled = count_item > 0;
			this.menuItemEditDeselectAll.Enabled = count_item > 0;
			this.menuItemEditSelectAll.Enabled = count_item > 0;
			this.menuItemEditSelectAllSongs.Enabled = count_item > 0;
			this.toolBarButtonDesort.Enabled = this.menuItemEditDesort.Enabled = 
				count_item > 0 && m_CurrentSortColumn >= 0;
			this.toolBarButtonPlay.Enabled = this.toolBarButtonEnqueue.Enabled = count_selected > 0;

			this.ListViewFiles.AllowDrop = true;


			// ステータスバー
			if (count_item == 0)
				this.StatusBarPanel.Text = "ディレクトリまたはプレイリスト (m3u/pls/b4s) をドロップして下さい";
			else if (count_selected > 0)
				this.StatusBarPanel.Text = string.Format("{0:#,##0} ファイル  {1:#,##0} ファイルを選択中  メイン画面でプレイリストを選択して転送するか、メイン画面へドラッグして下さい",
					count_item, count_selected);
			else
				this.StatusBarPanel.Text = "転送したい曲を選択して下さい";
		}

		/// <summary>
		/// Throws if Target was not assigned, so callers must set it before the form is shown.
		/// </summary>
		private void ImportForm_Load(object sender, EventArgs e)
		{
			if (this.m_Target == null)
				throw new ApplicationException("内部エラー: Target が設定されていません。");
			RestoreWindowState();
			UpdateControlState();
		}

		private void ImportForm_Closing(object sender, CancelEventArgs e)
		{
			SaveWindowState();
		}

		/// <summary>
		/// Drags that carry DRAG_DUMMY_DATATYPE come from this list's own MakeDataObject, so they
		/// are left with no effect and cannot be dropped back in. For file drops Copy is preferred,
		/// with Move as the fallback.
		/// </summary>
		private void ListViewFiles_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DRAG_DUMMY_DATATYPE))
				return;
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				if ((e.AllowedEffect & DragDropEffects.Copy) != 0)
					e.Effect = DragDropEffects.Copy;
				else if ((e.AllowedEffect & DragDropEffects.Move) != 0)
					e.Effect = DragDropEffects.Move;
			}
		}

		/// <summary>
		/// The drop is not processed here. The event args are stored and a 1 ms timer is started,
		/// so this handler returns before the long search begins. A second drop that arrives while
		/// one is pending is ignored.
		/// </summary>
		private void ListViewFiles_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// XPOD_DUMMY_DATA がセットされていた場合はエラー
			Debug.Assert(e.Data.GetDataPresent(DRAG_DUMMY_DATATYPE) == false);

			if (m_DragDropEventArg != null)
			{
				return;
			}

			m_DragDropEventArg = e;
			TimerDrop.Start();
		}

		private DragEventArgs m_DragDropEventArg = null;

		/// <summary>
		/// The timer is disabled first so it fires only once per drop, and the stored args are
		/// cleared before searching so that a later drop is accepted again.
		/// </summary>
		private void TimerDrop_Tick(object sender, System.EventArgs e)
		{
			TimerDrop.Enabled = false;
			if (m_DragDropEventArg == null)
			{
				return;	// エラー
			}
			
			string[] filenames = m_DragDropEventArg.Data.GetData(DataFormats.FileDrop) as string[];
			m_DragDropEventArg = null;

			if (filenames != null)
			{
				this.Search(filenames);
			}
		}

		/// <summary>
		/// The command lock is held for the whole search and tag read. If the user cancels
		/// FileFinder for one name, the results it had already found are still kept, and the
		/// remaining names are skipped. Any exception is reported through Common.Error, and the
		/// control state is refreshed either way.
		/// </summary>
		public void Search(string[] filenames)
		{
			using (Britero.Sipc.SystemLock sl = XPodSipc.GetCommandLock()) 
			{
				this.StatusBarPanel.Text = "ファイルを検索中です...";
				try 
				{
					// 4096 is only the initial capacity; the list grows as needed.
					ArrayList fl = new ArrayList(4096);

					foreach (string name in filenames)
					{
						FileFinder fs = FileFinder.Get(name);
						bool completed = FormProcessing.Start(this, fs);
						fl.AddRange(fs.GetResult());
						if (!completed)
							break;
					}

					string[] files = (string[])fl.ToArray(typeof(string));
					if (files != null)
					{
						AddFileProcessing proc = new AddFileProcessing(this, files, INI.Instance.ImportOnlyMpx);
						FormProcessing.Start(this, proc);
					}
				}
				catch (Exception e)
				{
					Common.Error(e);
				}

				UpdateControlState();
			}
		}


		/// <summary>
		/// Called on the form's thread through Invoke. Tags are read only for names that match
		/// reMP3; a read that throws, or a file that no longer exists, leaves m null, so the row
		/// gets icon 1, blank tag columns and no initial selection. Sub-items are added in column
		/// order: directory, file name, size, title, artist, album, track, year.
		/// </summary>
		private void AddItem(string filename)
		{
			XPodDb xpodDb = m_Target.XPodDb;
			if (xpodDb == null)
				return;	// ありえないけど念のため

			IMp3Info m = null;
			try
			{
				if (reMP3.IsMatch(filename))
				{
					m = Mp3Info.Get(filename, xpodDb.Mp3Id3v1Encoding, xpodDb.Mp3Id3v2NotUnicodeEncoding, false);
					m.Refresh(false);
				}
			}
			catch (System.Exception)
			{
				m = null;
			}
			if (!File.Exists(filename))
			{
				m = null;
			}


			ListViewItem item = new ListViewItem();

			TagItem info = new TagItem(filename, m);
			item.Tag = info;

			// アイコン
			item.ImageIndex = m == null ? 1 : 0;

			// ディレクトリ
			item.Text = info.DirectoryName;

			// ファイル名
			item.SubItems.Add(info.FileName);

			// ファイルサイズ
			if (info.FileSize >= 0)
				item.SubItems.Add( info.FileSize.ToString("#,##0"));
			else
				item.SubItems.Add("");

			if (m != null)
			{
				// TAG - Title
				item.SubItems.Add(info.Title);

				// TAG - Artist
				item.SubItems.Add(info.Artist);

				//TAG - Album
				item.SubItems.Add(info.Album);

				//TAG - TrackNumber
				if (info.TrackNumber != 0)
					item.SubItems.Add(info.TrackNumber.ToString());
				else
					item.SubItems.Add("");

				//TAG - Year
				if (info.Year != 0)
					item.SubItems.Add(info.Year.ToString());
			}
			else
			{
				// TAG - Title
				item.SubItems.Add("");

				// TAG - Artist
				item.SubItems.Add("");

				//TAG - Album
				item.SubItems.Add("");

				//TAG - TrackNumber
				item.SubItems.Add("");

				//TAG - Year
				item.SubItems.Add("");
			}

			// リストに追加
			ListViewFiles.Items.Add(item);

			// mp3 ファイルなら最初は選択状態にしておく…かな
			if (m != null)
				item.Selected = true;
		}


		/// <summary>
		/// Holds one row's data for sorting and export. The tag fields stay empty or 0 when no MP3
		/// info was read, and FileSize stays 0 if the file length cannot be read.
		/// </summary>
		private class TagItem
		{
			public string DirectoryName;
			public string FileName;

			public int Index = 0;
			public string FullPathFilename = null;
			public IMp3Info Mp3Info = null;
			public int FileSize = 0;

			public string Title = "";
			public string Artist = "";
			public string Album = "";
			public int TrackNumber = 0;
			public int Year = 0;


			public TagItem(string fullPathFilename, IMp3Info mp3info)
			{
				// The static counter numbers rows in the order they were added, starting at 0. It
				// is not reset when the list is cleared, but IndexItemComparer only needs relative
				// order.
				Index = m_LastIndex++;
				FullPathFilename = fullPathFilename;
				DirectoryName = Path.GetDirectoryName(FullPathFilename);
				FileName = Path.GetFileName(FullPathFilename);
				Mp3Info = mp3info;

				FileSize = 0;
				try 
				{
					FileSize = (int)new FileInfo(FullPathFilename).Length;
				}
				catch (Exception)
				{
				}


				if (mp3info != null)
				{
					Title = mp3info.Id3Title;
					Album = mp3info.Id3Album;
					Artist = mp3info.Id3Artist;
					TrackNumber = mp3info.Id3TrackNumber;
					Year = mp3info.Id3Year;
				}
			}

			private static int m_LastIndex = 0;
		}
		#region background task for adding files


		/// <summary>
		/// Adds rows for a list of files as a step-by-step ProcessingBase job. The step total is
		/// filenames.Length, so names skipped as non-MP3 still count as steps.
		/// </summary>
		private class AddFileProcessing : Britero.Lib.ProcessingBase
		{
			public AddFileProcessing(ImportForm owner, string[] filenames, bool importOnlyMpx) : base("タグの読み込み中", filenames.Length)
			{
				if (owner == null)
					throw EF.ArgumentNullException("owner");
				if (filenames == null)
					throw EF.ArgumentNullException("filenames");
				m_Owner = owner;
				m_Filenames = filenames;
				m_ImportOnlyMpx = importOnlyMpx;
			}

			public override void DoProcess()
			{
				foreach (string name in this.m_Filenames)
				{
					// StartNext returning false ends the loop, and rows already added stay in the
					// list.
					if (!this.StartNext(name))
						break;
					// With ImportOnlyMpx set, only names ending in .mp1, .mp2 or .mp3 become rows.
					if (m_ImportOnlyMpx && !reMP3.IsMatch(name))
						continue;

					// The row goes into the list on the form's own thread.
					m_Owner.Invoke(new AddItemDelegate(m_Owner.AddItem), new object[] { name });
				}
			}

			private delegate void AddItemDelegate(string filename);

			private string[] m_Filenames;
			private ImportForm m_Owner;
			private bool m_ImportOnlyMpx;
		}
		#endregion


		/// <summary>
		/// Restores the order in which rows were added by comparing TagItem.Index; for example, 3 -
		/// 7 = -4 puts row 3 first. The constructor is private, so Default is the only instance.
		/// </summary>
		private class IndexItemComparer : IComparer
		{
			private IndexItemComparer()
			{
			}
			public int Compare(Object o1, Object o2)
			{
				TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
				TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
				return t1.Index - t2.Index;
			}
			public static IndexItemComparer Default = new IndexItemComparer();
		}

		/// <summary>
		/// Base class for the per-column orders. Each subclass compares its own key and, on a tie,
		/// falls back to DefaultComparer, so equal keys still get a fixed order. String keys are
		/// compared ignoring case.
		/// </summary>
		private class ItemComparer : IComparer
		{
			protected ItemComparer()
			{
			}

			public virtual int Compare(Object o1, Object o2)
			{
				TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
				TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
				return DefaultComparer(t1, t2);
			}

			/// <summary>
			/// The fallback order is artist, year, album, track, title, directory, file name. For
			/// example, two rows by the same artist from 1999 and 2001 give -2, so the 1999 row
			/// sorts first.
			/// </summary>
			protected int DefaultComparer(TagItem t1, TagItem t2)
			{
				int r;
				r = string.Compare(t1.Artist, t2.Artist, true);
				if (r != 0)
					return r;
				r = t1.Year - t2.Year;
				if (r != 0)
					return r;
				r = string.Compare(t1.Album, t2.Album, true);
				if (r != 0)
					return r;
				r = t1.TrackNumber - t2.TrackNumber;
				if (r != 0)
					return r;
				r = string.Compare(t1.Title, t2.Title, true);
				if (r != 0)
					return r;
				r = string.Compare(t1.DirectoryName, t2.DirectoryName, true);
				if (r != 0)
					return r;
				r = string.Compare(t1.FileName, t2.FileName, true);
				if (r != 0)
					return r;
				return 0;
			}

			public virtual ItemComparer BaseComparer {get {return this;}}
			public virtual bool Reversed {get {return false;}}


			/// <summary>
			/// Wraps a comparer in Reverse, which negates every result.
			/// </summary>
			public static ItemComparer GetReversed(ItemComparer org)
			{
				return new Reverse(org);
			}

			private class Reverse : ItemComparer
			{
				public Reverse(ItemComparer org)
				{
					if (org == null)
						throw EF.ArgumentNullException("org");
					m_Base = org;
				}

				/// <summary>
				/// Reverse reports the comparer it wraps and true, while the plain comparers report
				/// themselves and false.
				/// </summary>
				public override ItemComparer BaseComparer {get {return m_Base;}}
				public override bool Reversed {get {return true;}}

				public override int Compare(Object o1, Object o2)
				{
					return -m_Base.Compare(o1, o2);
				}

				private ItemComparer m_Base;
			}


			public static ItemComparer TitleComparer = new TitleComparerImpl();
			private class TitleComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = string.Compare(t1.Title, t2.Title, true);
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}


			public static ItemComparer ArtistComparer = new ArtistComparerImpl();
			private class ArtistComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = string.Compare(t1.Artist, t2.Artist, true);
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}


			public static ItemComparer AlbumComparer = new AlbumComparerImpl();
			private class AlbumComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = string.Compare(t1.Album, t2.Album, true);
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}


			public static ItemComparer TrackNumberComparer = new TrackNumberComparerImpl();
			private class TrackNumberComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = t1.TrackNumber - t2.TrackNumber;
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}


			public static ItemComparer YearComparer = new YearComparerImpl();
			private class YearComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = t1.Year - t2.Year;
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}


			public static ItemComparer FileSizeComparer = new FileSizeComparerImpl();
			private class FileSizeComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = t1.FileSize - t2.FileSize;
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}


			public static ItemComparer FileNameComparer = new FileNameComparerImpl();
			private class FileNameComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = string.Compare(t1.FileName, t2.FileName, true);
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}


			public static ItemComparer DirectoryNameComparer = new DirectoryNameComparerImpl();
			private class DirectoryNameComparerImpl : ItemComparer
			{
				public override int Compare(Object o1, Object o2) 
				{
					TagItem t1 = (TagItem)((ListViewItem)o1).Tag;
					TagItem t2 = (TagItem)((ListViewItem)o2).Tag;
					int r;
					r = string.Compare(t1.DirectoryName, t2.DirectoryName, true);
					if (r != 0)
						return r;
					return DefaultComparer(t1, t2);
				}
			}
		}

		#region 選択
		/// <summary>
		/// Only sets a flag; Application_Idle does the refresh.
		/// </summary>
		private void ListViewFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// ボタンの状態を設定し直す
			this.m_SelectedChanged = true;
		}
		bool m_SelectedChanged = false;
		
		/// <summary>
		/// 全て削除
		/// </summary>
		private void menuItemEditClearItems_Click(object sender, System.EventArgs e)
		{
			ListViewFiles.Items.Clear();
		}

		/// <summary>
		/// 全て選択
		/// </summary>
		private void menuItemEditSelectAll_Click(object sender, System.EventArgs e)
		{
			this.SelectAll();
		}

		private void menuItemEditDeselectAll_Click(object sender, System.EventArgs e)
		{
			this.DeselectAll();
		}
		#endregion
		private void menuItemImportDo_Click(object sender, System.EventArgs e)
		{
			DoImport(this.m_Target.CurrentFolderInfo);
		}

		private void menuItemImportExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == this.toolBarButtonImportToPlayList)
				DoImport(this.m_Target.CurrentFolderInfo);
			else if (e.Button == this.toolBarButtonImportToIPod)
				DoImport(this.m_Target.IPodFolderInfo);
			else if (e.Button == this.toolBarButtonDesort)
				this.SortSongs(-1);
			else if (e.Button == this.toolBarButtonPlay)
				this.PlayFiles();
			else if (e.Button == this.toolBarButtonEnqueue)
				this.EnqueueFiles();
		}

		private void menuItemEditSelectAllSongs_Click(object sender, System.EventArgs e)
		{
			this.SelectAllSongFiles();
		}

		/// <summary>
		/// Iterates an IterIsolate wrapper of the selection rather than the live SelectedItems
		/// collection, which shrinks as each row is removed.
		/// </summary>
		private void menuItemEditDelete_Click(object sender, System.EventArgs e)
		{
			this.StatusBarPanel.Text = "削除しています...";
			foreach (ListViewItem item in new IterIsolate(ListViewFiles.SelectedItems))
			{
				ListViewFiles.Items.Remove(item);
			}
			this.UpdateControlState();
		}

		/// <summary>
		/// The settings dialog gets the database only while the iPod is connected, and null
		/// otherwise.
		/// </summary>
		private void menuItemImportOption_Click(object sender, System.EventArgs e)
		{
			FormSetting f = new FormSetting();
			f.XPodDb = m_Target.IPodConnected ? m_Target.XPodDb : null;
			f.SetPage(FormSetting.Page.Import);

			f.ShowDialog(this);
		}

		private void menuItemImportToIPod_Click(object sender, System.EventArgs e)
		{
			DoImport(this.m_Target.IPodFolderInfo);
		}

		private void menuItemEditDesort_Click(object sender, System.EventArgs e)
		{
			this.SortSongs(-1);
		}

		private void SelectAll()
		{
			foreach (ListViewItem item in this.ListViewFiles.Items)
				item.Selected = true;
			this.UpdateControlState();
		}

		private void SelectAllSongFiles()
		{
			foreach (ListViewItem item in this.ListViewFiles.Items)
				item.Selected = ((TagItem)item.Tag).Mp3Info != null;
			this.UpdateControlState();
		}

		private void DeselectAll()
		{
			foreach (ListViewItem item in this.ListViewFiles.Items)
				item.Selected = false;
			this.UpdateControlState();
		}

		/// <summary>
		/// Both the drag-out and DoImport use this. It holds the selected full paths as FileDrop
		/// plus the marker format that makes this list's DragEnter refuse its own drags.
		/// </summary>
		private DataObject MakeDataObject()
		{
			DataObject data = new DataObject();
			data.SetData(DataFormats.FileDrop, GetSelectedFiles());
			data.SetData(DRAG_DUMMY_DATATYPE, false, "");

			return data;
		}

		private static readonly string DRAG_DUMMY_DATATYPE = "XPOD_IMPORT_DUMMY";

		/// <summary>
		/// A null folder, such as when no current playlist exists, does nothing. The selection is
		/// packaged exactly as for a drag and passed to the folder's accepter. The finally block
		/// refreshes controls and raises AfterImport even when the import throws.
		/// </summary>
		private void DoImport(FolderInfo fi)
		{
			if (fi == null)
				return;
			
			try
			{
				this.StatusBarPanel.Text = "インポートの準備中です...";

				// 選択されているファイルをコピーする。
				DataObject data = this.MakeDataObject();
				this.StatusBarPanel.Text = "インポート中...";

				FormProcessing.Start(this, 
					fi.GetAccepter(new DataObjectEx(data)));
			}
			catch (System.Exception e)
			{
				Common.Error(e);
			}
			finally
			{
				this.UpdateControlState();
				// OWNER に通知する
				this.OnAfterImport();
			}
		}

		/// <summary>
		/// Only Copy is offered, so targets cannot move the files away.
		/// </summary>
		private void ListViewFiles_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			DataObject data = this.MakeDataObject();
			this.ListViewFiles.DoDragDrop(data, DragDropEffects.Copy);
		}


		/// <summary>
		/// Opacity comes from the configured percentage, so 70 gives 0.7. Any other case is fully
		/// opaque. Activation calls this with false.
		/// </summary>
		public void SetSeeThrough(bool on)
		{
			if (INI.Instance.ImportWindowSeeThrough)
			{
				if (on) 
				{
					this.Opacity = INI.Instance.ImportWindowSeeThroughPercent / 100.0;
					return;
				}
			}
			this.Opacity = 1;
		}

		#region AfterImport... event
		public event EventHandler AfterImport;

		protected virtual void OnAfterImport()
		{
			if (AfterImport != null)
				AfterImport(this, EventArgs.Empty);
		}
		#endregion

		#region "target"
		/// <summary>
		/// A null value throws. The setter subscribes to the target's folder and database change
		/// events, so the form refreshes when either changes.
		/// </summary>
		public IImportTarget Target
		{
			get {return m_Target;}
			set 
			{
				if (value == null)
					throw EF.ArgumentNullException("value");
				m_Target = value;

				m_Target.FolderInfoChanged += new EventHandler(Target_FolderInfoChanged);
				m_Target.XPodDbChanged += new EventHandler(Target_XPodDbChanged);
			}
		}

		private void Target_FolderInfoChanged(object sender, EventArgs e)
		{
			this.UpdateControlState();
		}

		private IImportTarget m_Target;
		#endregion


		private void PlayFiles()
		{
			INI.Instance.PlayerFactory.GetPlayer().PlayFiles(this.GetSelectedFiles());
		}

		private void EnqueueFiles()
		{
			INI.Instance.PlayerFactory.GetPlayer().EnqueueFiles(this.GetSelectedFiles());
		}

		/// <summary>
		/// Keeps the selection order and skips rows whose TagItem has no path.
		/// </summary>
		private string[] GetSelectedFiles()
		{
			ListView.SelectedListViewItemCollection items = this.ListViewFiles.SelectedItems;
			ArrayList list = new ArrayList(items.Count);

			foreach (ListViewItem item in items)
			{
				TagItem t = item.Tag as TagItem;
				string file = t.FullPathFilename;
				if (file != null)
					list.Add(file);
			}
			return (string[])list.ToArray(typeof(string));
		}

		#region listview sort
		private void ListViewFiles_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			SortSongs(e.Column);
		}

		/// <summary>
		/// Any column index out of range, including -1, restores insertion order. Clicking the same
		/// column twice flips the direction; for example, clicking title sorts ascending, a second
		/// click reverses it, and clicking artist next sorts ascending again. The sorter is removed
		/// after each sort so rows added later are only appended, not re-sorted.
		/// </summary>
		public void SortSongs(int column)
		{
			// 列の指定が悪かったら元に戻す
			if (column < 0 || column >= ListViewFiles.Columns.Count)
			{
				column = -1;	// 元に戻す
				this.ListViewFiles.ListViewItemSorter = ImportForm.IndexItemComparer.Default;
				ListViewFiles.Sort();
			}
			else
			{
				ImportForm.ItemComparer comparer = m_ItemComparers[column];
				if (m_CurrentSortColumn == column)
				{
					// 同じ列で、二回連続でソート→ 逆順に
					this.m_CurrentSortAscending = !this.m_CurrentSortAscending;
				}
				else
				{
					this.m_CurrentSortAscending = true;
				}
				if (!this.m_CurrentSortAscending)
				{
					comparer = ImportForm.ItemComparer.GetReversed(comparer);
				}
				this.ListViewFiles.ListViewItemSorter = comparer;
				ListViewFiles.Sort();
			}

			this.ListViewFiles.ListViewItemSorter = null;
			ListViewFiles.Sorting = SortOrder.None;

			this.m_CurrentSortColumn = column;
			UpdateControlState();
		}

		/// <summary>
		/// Indexed by the column number, so the order must match the ListView columns: directory,
		/// file name, size, title, artist, album, track, year.
		/// </summary>
		private static readonly ImportForm.ItemComparer[] m_ItemComparers = new ItemComparer[] 
			{
				ItemComparer.DirectoryNameComparer,
				ItemComparer.FileNameComparer,
				ItemComparer.FileSizeComparer,
				ItemComparer.TitleComparer,
				ItemComparer.ArtistComparer,
				ItemComparer.AlbumComparer,
				ItemComparer.TrackNumberComparer,
				ItemComparer.YearComparer
			};

		/// <summary>
		/// -1 means insertion order. UpdateControlState and IsItemSorted read this value.
		/// </summary>
		private int m_CurrentSortColumn = -1;
		private bool m_CurrentSortAscending = false;
		#endregion

		private void ImportForm_Activated(object sender, System.EventArgs e)
		{
			SetSeeThrough(false);
		}

		/// <summary>
		/// The configured double-click action is inverted while Ctrl is held.
		/// </summary>
		private void ListViewFiles_DoubleClick(object sender, System.EventArgs e)
		{
			bool enqueue = INI.Instance.PlayerFactory.EnqueueOnDoubleClick;
			// ホントは e を調べないといけないのだが、Ctrlが押されているかどうか分かてればいいんだな
			if ((Control.ModifierKeys & Keys.Control) != 0)
				enqueue = !enqueue;

			if (enqueue)
				this.EnqueueFiles();
			else
				this.PlayFiles();
		}

		/// <summary>
		/// Enter plays and Ctrl+Enter enqueues. Handled stops the key from being processed further.
		/// </summary>
		private void ListViewFiles_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			Keys key = e.KeyCode;
			if (key != Keys.Enter)
				return;
			if (e.Control)
				this.EnqueueFiles();
			else
				this.PlayFiles();
			e.Handled = true;
		}

		/// <summary>
		/// Matches names ending in .mp1, .mp2 or .mp3 in any case, so "A.MP3" matches but
		/// "a.mp3.bak" does not.
		/// </summary>
		private static readonly Regex reMP3 = new Regex(@"\.mp[123]$", RegexOptions.IgnoreCase);
		public bool IsItemSorted { get {return m_CurrentSortColumn >= 0;} }
	}
}
