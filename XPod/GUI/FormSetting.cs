/*
 * Shows a settings dialog over the shared INI.Instance store. On Load every control is filled from
 * INI.Instance; on OK SaveSettings writes each value back and then passes three of them to an
 * attached XPodDb, if one is set; Cancel writes nothing. UpdateControlState is re-run from Load
 * and from the find-option and player event handlers. It keeps the dependent controls in step with
 * the boxes and radio buttons they hang on. Callers can set XPodDb and call SetPage before showing
 * the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using XPod.Core;

namespace XPod.GUI
{
	public class FormSetting : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown NumericUpDownNumberOfBackups;
		private System.Windows.Forms.CheckBox CheckBoxScanTagOnConnect;
		private System.Windows.Forms.CheckBox CheckBoxWatchSongFiles;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.CheckBox CheckBoxBrowseIgnoreCase;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox CheckBoxSongFindOptionFileSize;
		private System.Windows.Forms.CheckBox CheckBoxSongFindOptionComposer;
		private System.Windows.Forms.CheckBox CheckBoxSongFindOptionTrackNumber;
		private System.Windows.Forms.CheckBox CheckBoxSongFindOptionAlbum;
		private System.Windows.Forms.CheckBox CheckBoxSongFindOptionArtist;
		private System.Windows.Forms.CheckBox CheckBoxSongFindOptionTitle;
		private System.Windows.Forms.CheckBox CheckBoxSongFindOptionMpegData;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.CheckBox CheckBoxImportOnlyMpx;
		private System.Windows.Forms.TabControl TabControlMain;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox CheckBoxSkipIfAlreadyExistInPlayList;
		private System.Windows.Forms.CheckBox CheckBoxAllowMultiInstance;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton RadioButtonPlayerInternal;
		private System.Windows.Forms.RadioButton RadioButtonPlayerWinamp;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox TextBoxWinampPath;
		private System.Windows.Forms.RadioButton RadioButtonPlayerKBMP;
		private System.Windows.Forms.RadioButton RadioButtonPlayerOther;
		private System.Windows.Forms.LinkLabel LinkLabelWinamp;
		private System.Windows.Forms.LinkLabel LinkLabelKBMP;
		private System.Windows.Forms.Button ButtonBrowseWinamp;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.OpenFileDialog openFileDialogExeBrowse;
		private System.Windows.Forms.TextBox TextBoxOtherPlayerPath;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Button ButtonBrowseOtherPlayer;
		private System.Windows.Forms.TabPage tabPage6;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox TextBoxTagEditorPath;
		private System.Windows.Forms.Button ButtonBrowseTagEditor;
		private System.Windows.Forms.CheckBox CheckBoxEnqueueOnDoubleClick;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TextBox TextBoxOtherPlayerPlayArg;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TextBox TextBoxOtherPlayerEnqueueArg;
		private System.Windows.Forms.CheckBox CheckBoxOtherPlayerUseM3uPlaylist;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.Panel PanelWinampOptions;
		private System.Windows.Forms.Panel PanelOtherPlayerOptions;
		private System.Windows.Forms.CheckBox CheckBoxImportWindowSeeThrough;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.NumericUpDown NumericUpDownImportWindowSeeThroughPercent;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.CheckBox CheckBoxDontDeleteFiles;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Optional link to the live database; while it is null, SaveSettings updates only
		/// INI.Instance.
		/// </summary>
		XPodDb m_XPodDb = null;

		/// <summary>
		/// InitializeComponent must run first, because it creates every control that MyInit or any
		/// handler touches.
		/// </summary>
		public FormSetting()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// 追加
			MyInit();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose, not when called from a
			// finalizer.
			if( disposing )
			{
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormSetting));
			this.TabControlMain = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.label7 = new System.Windows.Forms.Label();
			this.CheckBoxAllowMultiInstance = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.CheckBoxWatchSongFiles = new System.Windows.Forms.CheckBox();
			this.CheckBoxScanTagOnConnect = new System.Windows.Forms.CheckBox();
			this.NumericUpDownNumberOfBackups = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label21 = new System.Windows.Forms.Label();
			this.NumericUpDownImportWindowSeeThroughPercent = new System.Windows.Forms.NumericUpDown();
			this.label18 = new System.Windows.Forms.Label();
			this.CheckBoxImportWindowSeeThrough = new System.Windows.Forms.CheckBox();
			this.CheckBoxImportOnlyMpx = new System.Windows.Forms.CheckBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.CheckBoxSkipIfAlreadyExistInPlayList = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.CheckBoxSongFindOptionTitle = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.CheckBoxSongFindOptionMpegData = new System.Windows.Forms.CheckBox();
			this.CheckBoxSongFindOptionFileSize = new System.Windows.Forms.CheckBox();
			this.CheckBoxSongFindOptionComposer = new System.Windows.Forms.CheckBox();
			this.CheckBoxSongFindOptionTrackNumber = new System.Windows.Forms.CheckBox();
			this.CheckBoxSongFindOptionAlbum = new System.Windows.Forms.CheckBox();
			this.CheckBoxSongFindOptionArtist = new System.Windows.Forms.CheckBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.CheckBoxBrowseIgnoreCase = new System.Windows.Forms.CheckBox();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.CheckBoxEnqueueOnDoubleClick = new System.Windows.Forms.CheckBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.label11 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.PanelOtherPlayerOptions = new System.Windows.Forms.Panel();
			this.TextBoxOtherPlayerEnqueueArg = new System.Windows.Forms.TextBox();
			this.TextBoxOtherPlayerPath = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.ButtonBrowseOtherPlayer = new System.Windows.Forms.Button();
			this.CheckBoxOtherPlayerUseM3uPlaylist = new System.Windows.Forms.CheckBox();
			this.TextBoxOtherPlayerPlayArg = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.PanelWinampOptions = new System.Windows.Forms.Panel();
			this.TextBoxWinampPath = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.ButtonBrowseWinamp = new System.Windows.Forms.Button();
			this.LinkLabelKBMP = new System.Windows.Forms.LinkLabel();
			this.RadioButtonPlayerOther = new System.Windows.Forms.RadioButton();
			this.RadioButtonPlayerKBMP = new System.Windows.Forms.RadioButton();
			this.RadioButtonPlayerInternal = new System.Windows.Forms.RadioButton();
			this.LinkLabelWinamp = new System.Windows.Forms.LinkLabel();
			this.RadioButtonPlayerWinamp = new System.Windows.Forms.RadioButton();
			this.tabPage6 = new System.Windows.Forms.TabPage();
			this.label20 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.label17 = new System.Windows.Forms.Label();
			this.ButtonBrowseTagEditor = new System.Windows.Forms.Button();
			this.TextBoxTagEditorPath = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.openFileDialogExeBrowse = new System.Windows.Forms.OpenFileDialog();
			this.CheckBoxDontDeleteFiles = new System.Windows.Forms.CheckBox();
			this.TabControlMain.SuspendLayout();
			this.tabPage1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownNumberOfBackups)).BeginInit();
			this.tabPage4.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownImportWindowSeeThroughPercent)).BeginInit();
			this.tabPage2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.tabPage5.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.PanelOtherPlayerOptions.SuspendLayout();
			this.PanelWinampOptions.SuspendLayout();
			this.tabPage6.SuspendLayout();
			this.SuspendLayout();
			// 
			// TabControlMain
			// 
			this.TabControlMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.TabControlMain.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.tabPage1,
																						 this.tabPage4,
																						 this.tabPage2,
																						 this.tabPage3,
																						 this.tabPage5,
																						 this.tabPage6});
			this.TabControlMain.Location = new System.Drawing.Point(8, 8);
			this.TabControlMain.Name = "TabControlMain";
			this.TabControlMain.SelectedIndex = 0;
			this.TabControlMain.Size = new System.Drawing.Size(548, 372);
			this.TabControlMain.TabIndex = 0;
			this.TabControlMain.TabStop = false;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.CheckBoxDontDeleteFiles,
																				   this.label7,
																				   this.CheckBoxAllowMultiInstance,
																				   this.label6,
																				   this.label5,
																				   this.label4,
																				   this.CheckBoxWatchSongFiles,
																				   this.CheckBoxScanTagOnConnect,
																				   this.NumericUpDownNumberOfBackups,
																				   this.label1});
			this.tabPage1.Location = new System.Drawing.Point(4, 21);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(540, 347);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "全般";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(24, 172);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(348, 23);
			this.label7.TabIndex = 9;
			this.label7.Text = "※ iPod を２台以上差すと、iPod 間の転送ができます。";
			// 
			// CheckBoxAllowMultiInstance
			// 
			this.CheckBoxAllowMultiInstance.Location = new System.Drawing.Point(8, 148);
			this.CheckBoxAllowMultiInstance.Name = "CheckBoxAllowMultiInstance";
			this.CheckBoxAllowMultiInstance.Size = new System.Drawing.Size(412, 24);
			this.CheckBoxAllowMultiInstance.TabIndex = 8;
			this.CheckBoxAllowMultiInstance.Text = "重複起動を許可する(&M)";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(12, 32);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(348, 23);
			this.label6.TabIndex = 7;
			this.label6.Text = "※ 気休めですが、５個くらい作っておくとイイ事があるかも。";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(24, 80);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(348, 23);
			this.label5.TabIndex = 6;
			this.label5.Text = "※ なるべくオンをお勧めします。特に他の転送ソフトと共存する場合。";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(24, 124);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(496, 23);
			this.label4.TabIndex = 5;
			this.label4.Text = "※ 微妙な問題があるので、しばらく使えなくします。";
			// 
			// CheckBoxWatchSongFiles
			// 
			this.CheckBoxWatchSongFiles.Enabled = false;
			this.CheckBoxWatchSongFiles.Location = new System.Drawing.Point(8, 100);
			this.CheckBoxWatchSongFiles.Name = "CheckBoxWatchSongFiles";
			this.CheckBoxWatchSongFiles.Size = new System.Drawing.Size(428, 24);
			this.CheckBoxWatchSongFiles.TabIndex = 4;
			this.CheckBoxWatchSongFiles.Text = "曲ファイルの変更を監視して、変更があったらタグを読み直す(&W)";
			// 
			// CheckBoxScanTagOnConnect
			// 
			this.CheckBoxScanTagOnConnect.Location = new System.Drawing.Point(8, 56);
			this.CheckBoxScanTagOnConnect.Name = "CheckBoxScanTagOnConnect";
			this.CheckBoxScanTagOnConnect.Size = new System.Drawing.Size(428, 24);
			this.CheckBoxScanTagOnConnect.TabIndex = 3;
			this.CheckBoxScanTagOnConnect.Text = "接続時、更新されているファイルのタグを再スキャンする(&S)";
			// 
			// NumericUpDownNumberOfBackups
			// 
			this.NumericUpDownNumberOfBackups.Location = new System.Drawing.Point(272, 12);
			this.NumericUpDownNumberOfBackups.Minimum = new System.Decimal(new int[] {
																						 1,
																						 0,
																						 0,
																						 0});
			this.NumericUpDownNumberOfBackups.Name = "NumericUpDownNumberOfBackups";
			this.NumericUpDownNumberOfBackups.Size = new System.Drawing.Size(56, 19);
			this.NumericUpDownNumberOfBackups.TabIndex = 1;
			this.NumericUpDownNumberOfBackups.Value = new System.Decimal(new int[] {
																					   1,
																					   0,
																					   0,
																					   0});
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(364, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "接続時に作成する iTunesDB のバックアップの数(&B):";
			// 
			// tabPage4
			// 
			this.tabPage4.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.panel1,
																				   this.CheckBoxImportWindowSeeThrough,
																				   this.CheckBoxImportOnlyMpx});
			this.tabPage4.Location = new System.Drawing.Point(4, 21);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Size = new System.Drawing.Size(540, 347);
			this.tabPage4.TabIndex = 3;
			this.tabPage4.Text = "インポート";
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.label21,
																				 this.NumericUpDownImportWindowSeeThroughPercent,
																				 this.label18});
			this.panel1.Location = new System.Drawing.Point(28, 60);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(388, 28);
			this.panel1.TabIndex = 2;
			// 
			// label21
			// 
			this.label21.Location = new System.Drawing.Point(136, 4);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(256, 23);
			this.label21.TabIndex = 2;
			this.label21.Text = "小さいほど、すけます。";
			// 
			// NumericUpDownImportWindowSeeThroughPercent
			// 
			this.NumericUpDownImportWindowSeeThroughPercent.Increment = new System.Decimal(new int[] {
																										  10,
																										  0,
																										  0,
																										  0});
			this.NumericUpDownImportWindowSeeThroughPercent.Location = new System.Drawing.Point(76, 0);
			this.NumericUpDownImportWindowSeeThroughPercent.Minimum = new System.Decimal(new int[] {
																									   10,
																									   0,
																									   0,
																									   0});
			this.NumericUpDownImportWindowSeeThroughPercent.Name = "NumericUpDownImportWindowSeeThroughPercent";
			this.NumericUpDownImportWindowSeeThroughPercent.Size = new System.Drawing.Size(52, 19);
			this.NumericUpDownImportWindowSeeThroughPercent.TabIndex = 1;
			this.NumericUpDownImportWindowSeeThroughPercent.Value = new System.Decimal(new int[] {
																									 10,
																									 0,
																									 0,
																									 0});
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(4, 4);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(88, 23);
			this.label18.TabIndex = 0;
			this.label18.Text = "すけ具合(&P):";
			// 
			// CheckBoxImportWindowSeeThrough
			// 
			this.CheckBoxImportWindowSeeThrough.Location = new System.Drawing.Point(12, 36);
			this.CheckBoxImportWindowSeeThrough.Name = "CheckBoxImportWindowSeeThrough";
			this.CheckBoxImportWindowSeeThrough.Size = new System.Drawing.Size(504, 24);
			this.CheckBoxImportWindowSeeThrough.TabIndex = 1;
			this.CheckBoxImportWindowSeeThrough.Text = "インポートウインドウをすけすけにする(&S)  ※ Win2000 以降のみ";
			// 
			// CheckBoxImportOnlyMpx
			// 
			this.CheckBoxImportOnlyMpx.Location = new System.Drawing.Point(12, 8);
			this.CheckBoxImportOnlyMpx.Name = "CheckBoxImportOnlyMpx";
			this.CheckBoxImportOnlyMpx.Size = new System.Drawing.Size(348, 24);
			this.CheckBoxImportOnlyMpx.TabIndex = 0;
			this.CheckBoxImportOnlyMpx.Text = "検索対象のファイルは MP1/2/3 のみ(&O)";
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.CheckBoxSkipIfAlreadyExistInPlayList,
																				   this.label3,
																				   this.groupBox1});
			this.tabPage2.Location = new System.Drawing.Point(4, 21);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(540, 347);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "転送";
			// 
			// CheckBoxSkipIfAlreadyExistInPlayList
			// 
			this.CheckBoxSkipIfAlreadyExistInPlayList.Location = new System.Drawing.Point(20, 188);
			this.CheckBoxSkipIfAlreadyExistInPlayList.Name = "CheckBoxSkipIfAlreadyExistInPlayList";
			this.CheckBoxSkipIfAlreadyExistInPlayList.Size = new System.Drawing.Size(388, 24);
			this.CheckBoxSkipIfAlreadyExistInPlayList.TabIndex = 2;
			this.CheckBoxSkipIfAlreadyExistInPlayList.Text = "プレイリストへの転送時、既に入っている曲はスキップする(&P)";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(12, 160);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(432, 23);
			this.label3.TabIndex = 1;
			this.label3.Text = "*1 iPod 上の 「タイトル」 とは、タグが空の場合、ファイル名がタイトルとして使用されます。";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.CheckBoxSongFindOptionTitle,
																					this.label2,
																					this.CheckBoxSongFindOptionMpegData,
																					this.CheckBoxSongFindOptionFileSize,
																					this.CheckBoxSongFindOptionComposer,
																					this.CheckBoxSongFindOptionTrackNumber,
																					this.CheckBoxSongFindOptionAlbum,
																					this.CheckBoxSongFindOptionArtist});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(380, 148);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "PC→iPod 転送時、既に入っている曲かどうかのチェックには、XXX を比較";
			// 
			// CheckBoxSongFindOptionTitle
			// 
			this.CheckBoxSongFindOptionTitle.Location = new System.Drawing.Point(12, 20);
			this.CheckBoxSongFindOptionTitle.Name = "CheckBoxSongFindOptionTitle";
			this.CheckBoxSongFindOptionTitle.TabIndex = 0;
			this.CheckBoxSongFindOptionTitle.Text = "タイトル(&T) *1";
			this.CheckBoxSongFindOptionTitle.CheckedChanged += new System.EventHandler(this.CheckBoxSongFindOptionTitle_CheckedChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 120);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(360, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "全てオフの場合、既に同じ曲が入っていても、無視して転送されます。";
			// 
			// CheckBoxSongFindOptionMpegData
			// 
			this.CheckBoxSongFindOptionMpegData.Location = new System.Drawing.Point(168, 68);
			this.CheckBoxSongFindOptionMpegData.Name = "CheckBoxSongFindOptionMpegData";
			this.CheckBoxSongFindOptionMpegData.Size = new System.Drawing.Size(140, 24);
			this.CheckBoxSongFindOptionMpegData.TabIndex = 6;
			this.CheckBoxSongFindOptionMpegData.Text = "MP3データ部分(&D)";
			this.CheckBoxSongFindOptionMpegData.CheckedChanged += new System.EventHandler(this.CheckBoxSongFindOptionMpegData_CheckedChanged);
			// 
			// CheckBoxSongFindOptionFileSize
			// 
			this.CheckBoxSongFindOptionFileSize.Location = new System.Drawing.Point(168, 44);
			this.CheckBoxSongFindOptionFileSize.Name = "CheckBoxSongFindOptionFileSize";
			this.CheckBoxSongFindOptionFileSize.Size = new System.Drawing.Size(140, 24);
			this.CheckBoxSongFindOptionFileSize.TabIndex = 5;
			this.CheckBoxSongFindOptionFileSize.Text = "ファイルサイズ(&S)";
			this.CheckBoxSongFindOptionFileSize.CheckedChanged += new System.EventHandler(this.CheckBoxSongFindOptionFileSize_CheckedChanged);
			// 
			// CheckBoxSongFindOptionComposer
			// 
			this.CheckBoxSongFindOptionComposer.Location = new System.Drawing.Point(168, 20);
			this.CheckBoxSongFindOptionComposer.Name = "CheckBoxSongFindOptionComposer";
			this.CheckBoxSongFindOptionComposer.Size = new System.Drawing.Size(140, 24);
			this.CheckBoxSongFindOptionComposer.TabIndex = 4;
			this.CheckBoxSongFindOptionComposer.Text = "作曲者(&C)";
			this.CheckBoxSongFindOptionComposer.CheckedChanged += new System.EventHandler(this.CheckBoxSongFindOptionComposer_CheckedChanged);
			// 
			// CheckBoxSongFindOptionTrackNumber
			// 
			this.CheckBoxSongFindOptionTrackNumber.Location = new System.Drawing.Point(12, 92);
			this.CheckBoxSongFindOptionTrackNumber.Name = "CheckBoxSongFindOptionTrackNumber";
			this.CheckBoxSongFindOptionTrackNumber.TabIndex = 3;
			this.CheckBoxSongFindOptionTrackNumber.Text = "トラック番号(&T)";
			this.CheckBoxSongFindOptionTrackNumber.CheckedChanged += new System.EventHandler(this.CheckBoxSongFindOptionTrackNumber_CheckedChanged);
			// 
			// CheckBoxSongFindOptionAlbum
			// 
			this.CheckBoxSongFindOptionAlbum.Location = new System.Drawing.Point(12, 68);
			this.CheckBoxSongFindOptionAlbum.Name = "CheckBoxSongFindOptionAlbum";
			this.CheckBoxSongFindOptionAlbum.TabIndex = 2;
			this.CheckBoxSongFindOptionAlbum.Text = "アルバム(&M)";
			this.CheckBoxSongFindOptionAlbum.CheckedChanged += new System.EventHandler(this.CheckBoxSongFindOptionAlbum_CheckedChanged);
			// 
			// CheckBoxSongFindOptionArtist
			// 
			this.CheckBoxSongFindOptionArtist.Location = new System.Drawing.Point(12, 44);
			this.CheckBoxSongFindOptionArtist.Name = "CheckBoxSongFindOptionArtist";
			this.CheckBoxSongFindOptionArtist.TabIndex = 1;
			this.CheckBoxSongFindOptionArtist.Text = "アーティスト(&A)";
			this.CheckBoxSongFindOptionArtist.CheckedChanged += new System.EventHandler(this.CheckBoxSongFindOptionArtist_CheckedChanged);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.CheckBoxBrowseIgnoreCase});
			this.tabPage3.Location = new System.Drawing.Point(4, 21);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(540, 347);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "ブラウズ";
			// 
			// CheckBoxBrowseIgnoreCase
			// 
			this.CheckBoxBrowseIgnoreCase.Location = new System.Drawing.Point(12, 8);
			this.CheckBoxBrowseIgnoreCase.Name = "CheckBoxBrowseIgnoreCase";
			this.CheckBoxBrowseIgnoreCase.Size = new System.Drawing.Size(236, 24);
			this.CheckBoxBrowseIgnoreCase.TabIndex = 0;
			this.CheckBoxBrowseIgnoreCase.Text = "大文字小文字を区別したくない(&I)";
			// 
			// tabPage5
			// 
			this.tabPage5.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.CheckBoxEnqueueOnDoubleClick,
																				   this.linkLabel1,
																				   this.label11,
																				   this.groupBox2});
			this.tabPage5.Location = new System.Drawing.Point(4, 21);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Size = new System.Drawing.Size(540, 347);
			this.tabPage5.TabIndex = 4;
			this.tabPage5.Text = "再生";
			this.tabPage5.Click += new System.EventHandler(this.tabPage5_Click);
			// 
			// CheckBoxEnqueueOnDoubleClick
			// 
			this.CheckBoxEnqueueOnDoubleClick.Location = new System.Drawing.Point(12, 312);
			this.CheckBoxEnqueueOnDoubleClick.Name = "CheckBoxEnqueueOnDoubleClick";
			this.CheckBoxEnqueueOnDoubleClick.Size = new System.Drawing.Size(496, 24);
			this.CheckBoxEnqueueOnDoubleClick.TabIndex = 25;
			this.CheckBoxEnqueueOnDoubleClick.Text = "ダブルクリックは再生でなくてエンキュー(&Q)  ※ CTRL を押しながらだと、一時的に逆になります。";
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(28, 292);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(400, 23);
			this.linkLabel1.TabIndex = 24;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "http://plugin.example/wa2mgr/main.html";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(12, 276);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(428, 23);
			this.label11.TabIndex = 23;
			this.label11.Text = "※ Winamp3の場合、↓のプラグインを入れないと、細かい制御ができません。";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.PanelOtherPlayerOptions,
																					this.PanelWinampOptions,
																					this.LinkLabelKBMP,
																					this.RadioButtonPlayerOther,
																					this.RadioButtonPlayerKBMP,
																					this.RadioButtonPlayerInternal,
																					this.LinkLabelWinamp,
																					this.RadioButtonPlayerWinamp});
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(448, 260);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "再生に使用するアプリケーション";
			// 
			// PanelOtherPlayerOptions
			// 
			this.PanelOtherPlayerOptions.Controls.AddRange(new System.Windows.Forms.Control[] {
																								  this.TextBoxOtherPlayerEnqueueArg,
																								  this.TextBoxOtherPlayerPath,
																								  this.label10,
																								  this.label16,
																								  this.label15,
																								  this.label9,
																								  this.label14,
																								  this.ButtonBrowseOtherPlayer,
																								  this.CheckBoxOtherPlayerUseM3uPlaylist,
																								  this.TextBoxOtherPlayerPlayArg,
																								  this.label12});
			this.PanelOtherPlayerOptions.Location = new System.Drawing.Point(28, 140);
			this.PanelOtherPlayerOptions.Name = "PanelOtherPlayerOptions";
			this.PanelOtherPlayerOptions.Size = new System.Drawing.Size(412, 112);
			this.PanelOtherPlayerOptions.TabIndex = 11;
			// 
			// TextBoxOtherPlayerEnqueueArg
			// 
			this.TextBoxOtherPlayerEnqueueArg.Location = new System.Drawing.Point(132, 52);
			this.TextBoxOtherPlayerEnqueueArg.Name = "TextBoxOtherPlayerEnqueueArg";
			this.TextBoxOtherPlayerEnqueueArg.Size = new System.Drawing.Size(112, 19);
			this.TextBoxOtherPlayerEnqueueArg.TabIndex = 19;
			this.TextBoxOtherPlayerEnqueueArg.Text = "";
			// 
			// TextBoxOtherPlayerPath
			// 
			this.TextBoxOtherPlayerPath.Location = new System.Drawing.Point(52, 4);
			this.TextBoxOtherPlayerPath.Name = "TextBoxOtherPlayerPath";
			this.TextBoxOtherPlayerPath.Size = new System.Drawing.Size(324, 19);
			this.TextBoxOtherPlayerPath.TabIndex = 13;
			this.TextBoxOtherPlayerPath.Text = "C:\\Program Files\\Winamp3\\winamp3.exe";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(4, 52);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(124, 23);
			this.label10.TabIndex = 18;
			this.label10.Text = "エンキューのオプション(&U):";
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(24, 96);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(388, 20);
			this.label16.TabIndex = 22;
			this.label16.Text = "※ m3u を指定できない場合、一度に大量の曲を再生するとエラーが出ます。";
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(248, 52);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(136, 23);
			this.label15.TabIndex = 20;
			this.label15.Text = "※ Winamp の場合、/add";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(4, 28);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(108, 23);
			this.label9.TabIndex = 15;
			this.label9.Text = "再生のオプション(&L):";
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(248, 28);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(164, 23);
			this.label14.TabIndex = 17;
			this.label14.Text = "※ Winamp の場合、/replace";
			// 
			// ButtonBrowseOtherPlayer
			// 
			this.ButtonBrowseOtherPlayer.Location = new System.Drawing.Point(380, 4);
			this.ButtonBrowseOtherPlayer.Name = "ButtonBrowseOtherPlayer";
			this.ButtonBrowseOtherPlayer.Size = new System.Drawing.Size(20, 16);
			this.ButtonBrowseOtherPlayer.TabIndex = 14;
			this.ButtonBrowseOtherPlayer.Text = "...";
			this.ButtonBrowseOtherPlayer.Click += new System.EventHandler(this.ButtonBrowseOtherPlayer_Click);
			// 
			// CheckBoxOtherPlayerUseM3uPlaylist
			// 
			this.CheckBoxOtherPlayerUseM3uPlaylist.Location = new System.Drawing.Point(4, 72);
			this.CheckBoxOtherPlayerUseM3uPlaylist.Name = "CheckBoxOtherPlayerUseM3uPlaylist";
			this.CheckBoxOtherPlayerUseM3uPlaylist.Size = new System.Drawing.Size(328, 24);
			this.CheckBoxOtherPlayerUseM3uPlaylist.TabIndex = 21;
			this.CheckBoxOtherPlayerUseM3uPlaylist.Text = "このアプリは引数に m3u プレイリストを指定できる (&M)";
			// 
			// TextBoxOtherPlayerPlayArg
			// 
			this.TextBoxOtherPlayerPlayArg.Location = new System.Drawing.Point(132, 28);
			this.TextBoxOtherPlayerPlayArg.Name = "TextBoxOtherPlayerPlayArg";
			this.TextBoxOtherPlayerPlayArg.Size = new System.Drawing.Size(112, 19);
			this.TextBoxOtherPlayerPlayArg.TabIndex = 16;
			this.TextBoxOtherPlayerPlayArg.Text = "";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(4, 4);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(104, 23);
			this.label12.TabIndex = 12;
			this.label12.Text = "パス(&T):";
			// 
			// PanelWinampOptions
			// 
			this.PanelWinampOptions.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.TextBoxWinampPath,
																							 this.label8,
																							 this.ButtonBrowseWinamp});
			this.PanelWinampOptions.Location = new System.Drawing.Point(32, 68);
			this.PanelWinampOptions.Name = "PanelWinampOptions";
			this.PanelWinampOptions.Size = new System.Drawing.Size(408, 24);
			this.PanelWinampOptions.TabIndex = 4;
			// 
			// TextBoxWinampPath
			// 
			this.TextBoxWinampPath.Location = new System.Drawing.Point(48, 0);
			this.TextBoxWinampPath.Name = "TextBoxWinampPath";
			this.TextBoxWinampPath.Size = new System.Drawing.Size(324, 19);
			this.TextBoxWinampPath.TabIndex = 6;
			this.TextBoxWinampPath.Text = "C:\\Program Files\\Winamp3\\winamp3.exe";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(0, 4);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(104, 23);
			this.label8.TabIndex = 5;
			this.label8.Text = "パス(&P):";
			// 
			// ButtonBrowseWinamp
			// 
			this.ButtonBrowseWinamp.Location = new System.Drawing.Point(376, 4);
			this.ButtonBrowseWinamp.Name = "ButtonBrowseWinamp";
			this.ButtonBrowseWinamp.Size = new System.Drawing.Size(20, 16);
			this.ButtonBrowseWinamp.TabIndex = 7;
			this.ButtonBrowseWinamp.Text = "...";
			this.ButtonBrowseWinamp.Click += new System.EventHandler(this.ButtonBrowseWinamp_Click);
			// 
			// LinkLabelKBMP
			// 
			this.LinkLabelKBMP.Location = new System.Drawing.Point(132, 96);
			this.LinkLabelKBMP.Name = "LinkLabelKBMP";
			this.LinkLabelKBMP.Size = new System.Drawing.Size(272, 23);
			this.LinkLabelKBMP.TabIndex = 9;
			this.LinkLabelKBMP.TabStop = true;
			this.LinkLabelKBMP.Text = "http://mediaplayer.example/";
			this.LinkLabelKBMP.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// RadioButtonPlayerOther
			// 
			this.RadioButtonPlayerOther.Location = new System.Drawing.Point(12, 116);
			this.RadioButtonPlayerOther.Name = "RadioButtonPlayerOther";
			this.RadioButtonPlayerOther.Size = new System.Drawing.Size(420, 24);
			this.RadioButtonPlayerOther.TabIndex = 10;
			this.RadioButtonPlayerOther.Text = "その他(&O)  （プラグインなしの Winamp3 の場合もこちら）";
			this.RadioButtonPlayerOther.CheckedChanged += new System.EventHandler(this.Player_CheckChanged);
			// 
			// RadioButtonPlayerKBMP
			// 
			this.RadioButtonPlayerKBMP.Location = new System.Drawing.Point(12, 92);
			this.RadioButtonPlayerKBMP.Name = "RadioButtonPlayerKBMP";
			this.RadioButtonPlayerKBMP.Size = new System.Drawing.Size(112, 24);
			this.RadioButtonPlayerKBMP.TabIndex = 8;
			this.RadioButtonPlayerKBMP.Text = "&KbMedia Player";
			this.RadioButtonPlayerKBMP.CheckedChanged += new System.EventHandler(this.Player_CheckChanged);
			// 
			// RadioButtonPlayerInternal
			// 
			this.RadioButtonPlayerInternal.Enabled = false;
			this.RadioButtonPlayerInternal.Location = new System.Drawing.Point(12, 20);
			this.RadioButtonPlayerInternal.Name = "RadioButtonPlayerInternal";
			this.RadioButtonPlayerInternal.Size = new System.Drawing.Size(276, 24);
			this.RadioButtonPlayerInternal.TabIndex = 1;
			this.RadioButtonPlayerInternal.Text = "K/Ki で再生（いずれ） (&I)";
			this.RadioButtonPlayerInternal.CheckedChanged += new System.EventHandler(this.Player_CheckChanged);
			// 
			// LinkLabelWinamp
			// 
			this.LinkLabelWinamp.Location = new System.Drawing.Point(244, 48);
			this.LinkLabelWinamp.Name = "LinkLabelWinamp";
			this.LinkLabelWinamp.Size = new System.Drawing.Size(168, 23);
			this.LinkLabelWinamp.TabIndex = 3;
			this.LinkLabelWinamp.TabStop = true;
			this.LinkLabelWinamp.Text = "http://www.winamp.com/";
			this.LinkLabelWinamp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// RadioButtonPlayerWinamp
			// 
			this.RadioButtonPlayerWinamp.Location = new System.Drawing.Point(12, 44);
			this.RadioButtonPlayerWinamp.Name = "RadioButtonPlayerWinamp";
			this.RadioButtonPlayerWinamp.Size = new System.Drawing.Size(224, 24);
			this.RadioButtonPlayerWinamp.TabIndex = 2;
			this.RadioButtonPlayerWinamp.Text = "Nullsoft Winamp&2/（3+↓のプラグイン）";
			this.RadioButtonPlayerWinamp.CheckedChanged += new System.EventHandler(this.Player_CheckChanged);
			// 
			// tabPage6
			// 
			this.tabPage6.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.label20,
																				   this.label19,
																				   this.linkLabel2,
																				   this.label17,
																				   this.ButtonBrowseTagEditor,
																				   this.TextBoxTagEditorPath,
																				   this.label13});
			this.tabPage6.Location = new System.Drawing.Point(4, 21);
			this.tabPage6.Name = "tabPage6";
			this.tabPage6.Size = new System.Drawing.Size(540, 347);
			this.tabPage6.TabIndex = 5;
			this.tabPage6.Text = "タグ編集";
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(32, 104);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(452, 23);
			this.label20.TabIndex = 11;
			this.label20.Text = "タグを編集したら、K/Ki でタグのスキャン→いいえ、すると反映されます。";
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(32, 72);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(352, 32);
			this.label19.TabIndex = 10;
			this.label19.Text = "SuperTagEditor の場合、「オプション」→「一般」で、「タグ情報を更新してもタイムスタンプは・・・」 をオフにして下さい。";
			// 
			// linkLabel2
			// 
			this.linkLabel2.Location = new System.Drawing.Point(180, 56);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(240, 23);
			this.linkLabel2.TabIndex = 9;
			this.linkLabel2.TabStop = true;
			this.linkLabel2.Text = "http://tageditor.example/";
			this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(16, 56);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(220, 23);
			this.label17.TabIndex = 8;
			this.label17.Text = "※ おすすめは SuperTagEditor";
			// 
			// ButtonBrowseTagEditor
			// 
			this.ButtonBrowseTagEditor.Location = new System.Drawing.Point(416, 36);
			this.ButtonBrowseTagEditor.Name = "ButtonBrowseTagEditor";
			this.ButtonBrowseTagEditor.Size = new System.Drawing.Size(20, 16);
			this.ButtonBrowseTagEditor.TabIndex = 7;
			this.ButtonBrowseTagEditor.Text = "...";
			this.ButtonBrowseTagEditor.Click += new System.EventHandler(this.ButtonBrowseTagEditor_Click);
			// 
			// TextBoxTagEditorPath
			// 
			this.TextBoxTagEditorPath.Location = new System.Drawing.Point(8, 32);
			this.TextBoxTagEditorPath.Name = "TextBoxTagEditorPath";
			this.TextBoxTagEditorPath.Size = new System.Drawing.Size(404, 19);
			this.TextBoxTagEditorPath.TabIndex = 1;
			this.TextBoxTagEditorPath.Text = "SuperTagEditor.exe";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(8, 12);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(344, 23);
			this.label13.TabIndex = 0;
			this.label13.Text = "タグ編集アプリケーション: （※ m3u を引数に取れるもの）";
			// 
			// ButtonOK
			// 
			this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonOK.Location = new System.Drawing.Point(388, 388);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.TabIndex = 1;
			this.ButtonOK.Text = "OK";
			this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(472, 388);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 2;
			this.ButtonCancel.Text = "キャンセル";
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// openFileDialogExeBrowse
			// 
			this.openFileDialogExeBrowse.DefaultExt = "exe";
			this.openFileDialogExeBrowse.Filter = "実行ファイル|*.exe|すべてのファイル|*.*";
			this.openFileDialogExeBrowse.Title = "Winampの場所を参照";
			// 
			// CheckBoxDontDeleteFiles
			// 
			this.CheckBoxDontDeleteFiles.Location = new System.Drawing.Point(8, 192);
			this.CheckBoxDontDeleteFiles.Name = "CheckBoxDontDeleteFiles";
			this.CheckBoxDontDeleteFiles.Size = new System.Drawing.Size(428, 24);
			this.CheckBoxDontDeleteFiles.TabIndex = 10;
			this.CheckBoxDontDeleteFiles.Text = "曲ファイルは削除せず、ゴミディレクトリに移動する(&D)";
			// 
			// FormSetting
			// 
			this.AcceptButton = this.ButtonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(564, 417);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.ButtonCancel,
																		  this.ButtonOK,
																		  this.TabControlMain});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(150, 150);
			this.Name = "FormSetting";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "設定";
			this.Load += new System.EventHandler(this.FormSetting_Load);
			this.TabControlMain.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownNumberOfBackups)).EndInit();
			this.tabPage4.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownImportWindowSeeThroughPercent)).EndInit();
			this.tabPage2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.tabPage5.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.PanelOtherPlayerOptions.ResumeLayout(false);
			this.PanelWinampOptions.ResumeLayout(false);
			this.tabPage6.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void MyInit()
		{
		}

		/// <summary>
		/// Must be assigned before OK is pressed for the three database-level settings to take
		/// effect immediately.
		/// </summary>
		public XPodDb XPodDb
		{
			get
			{
				return m_XPodDb;
			}
			set
			{
				m_XPodDb = value;
			}
		}

		/// <summary>
		/// Setting Checked here raises CheckedChanged, so UpdateControlState already runs during
		/// loading. The final call still matters, because a control whose value does not change
		/// raises no event. For example, if every find option stays false, only that last call
		/// disables and clears the skip-in-playlist box.
		/// </summary>
		private void FormSetting_Load(object sender, System.EventArgs e)
		{
			// The control's range is Minimum 1 to the default Maximum of 100. Presetting Maximum
			// gives a fallback: a stored value such as 0 or 250 makes the next assignment throw,
			// the catch swallows it, and the box shows 100.
			NumericUpDownNumberOfBackups.Value
				= NumericUpDownNumberOfBackups.Maximum;

			try
			{
				NumericUpDownNumberOfBackups.Value =
					(decimal) INI.Instance.NumberOfBackups;
			}
			catch (Exception)
			{
				/// 無視していいはず・・・
			}

			CheckBoxScanTagOnConnect.Checked =
				INI.Instance.RescanTagsOnConnect;

			CheckBoxWatchSongFiles.Checked =
				INI.Instance.WatchSongFiles;

			CheckBoxBrowseIgnoreCase.Checked =
				INI.Instance.BrowserIgnoreCase;

			CheckBoxDontDeleteFiles.Checked =
				INI.Instance.DontDeleteFiles;

			CheckBoxImportOnlyMpx.Checked =
				INI.Instance.ImportOnlyMpx;

			// Each box reflects one bit of the flags value; with sf = Title | Artist, only those
			// two boxes end up checked.
			SongFinder.FindOptions sf = INI.Instance.SongFindOptions;
			CheckBoxSongFindOptionTitle.Checked = ((sf & SongFinder.FindOptions.Title) != 0);
			CheckBoxSongFindOptionAlbum.Checked = ((sf & SongFinder.FindOptions.Album) != 0);
			CheckBoxSongFindOptionArtist.Checked = ((sf & SongFinder.FindOptions.Artist) != 0);
			CheckBoxSongFindOptionComposer.Checked = ((sf & SongFinder.FindOptions.Composer) != 0);
			CheckBoxSongFindOptionFileSize.Checked = ((sf & SongFinder.FindOptions.FileSize) != 0);
			CheckBoxSongFindOptionTrackNumber.Checked = ((sf & SongFinder.FindOptions.TrackNumber) != 0);
			CheckBoxSongFindOptionMpegData.Checked = ((sf & SongFinder.FindOptions.MpegData) != 0);

			// Even if stored as true, this box is unchecked by UpdateControlState when no find
			// option is on.
			CheckBoxSkipIfAlreadyExistInPlayList.Checked =
				INI.Instance.SkipIfSongAlreadyExistsInPlayList;

			CheckBoxAllowMultiInstance.Checked =
				INI.Instance.AllowMultiInstance;

			// Internal, and any unlisted type, selects the Internal radio, which the designer
			// disables, so it can be shown but not chosen by the user. Checking one radio unchecks
			// the others, since all four share groupBox2.
			switch ( INI.Instance.PlayerFactory.Type )
			{
			case INI.PlayerType.Winamp2:
				RadioButtonPlayerWinamp.Checked = true;
				break;
			case INI.PlayerType.KbMediaPlayer:
				RadioButtonPlayerKBMP.Checked = true;
				break;
			case INI.PlayerType.Other:
				RadioButtonPlayerOther.Checked = true;
				break;
			case INI.PlayerType.Internal:
			default:
				RadioButtonPlayerInternal.Checked = true;
				break;
			}
			// Paths and arguments for every player are loaded whatever type is selected, so they
			// survive switching players.
			TextBoxWinampPath.Text =
				INI.Instance.PlayerFactory.WinampPath;
			TextBoxOtherPlayerPath.Text =
				INI.Instance.PlayerFactory.OtherPlayerPath;
			TextBoxOtherPlayerEnqueueArg.Text =
				INI.Instance.PlayerFactory.OtherPlayerEnqueueArg;
			TextBoxOtherPlayerPlayArg.Text =
				INI.Instance.PlayerFactory.OtherPlayerPlayArg;
			CheckBoxOtherPlayerUseM3uPlaylist.Checked =
				INI.Instance.PlayerFactory.OtherPlayerUseM3uPlaylist;

			CheckBoxEnqueueOnDoubleClick.Checked =
				INI.Instance.PlayerFactory.EnqueueOnDoubleClick;

			TextBoxTagEditorPath.Text =
				INI.Instance.ExternalTagEditorPath;

			CheckBoxImportWindowSeeThrough.Checked =
				INI.Instance.ImportWindowSeeThrough;
			// The int is converted to decimal and must fall within the control's range, Minimum 10
			// to default Maximum 100.
			NumericUpDownImportWindowSeeThroughPercent.Value =
				INI.Instance.ImportWindowSeeThroughPercent;

			UpdateControlState();
		}

		/// <summary>
		/// Settings are written before the dialog result is set, so a caller that sees OK can read
		/// the new INI values.
		/// </summary>
		private void ButtonOK_Click(object sender, System.EventArgs e)
		{
			SaveSettings();

			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Nothing is copied to INI.Instance, so edits made in the dialog are dropped; Esc reaches
		/// here too, as this button is the form's CancelButton.
		/// </summary>
		private void ButtonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Mirrors FormSetting_Load field by field; a setting added to one method needs a matching
		/// line in the other.
		/// </summary>
		private void SaveSettings()
		{
			// The decimal is truncated to int; with no decimal places configured, the value is
			// already whole.
			INI.Instance.NumberOfBackups = (int) 
				NumericUpDownNumberOfBackups.Value;
			INI.Instance.RescanTagsOnConnect =
				CheckBoxScanTagOnConnect.Checked;
			INI.Instance.WatchSongFiles =
				CheckBoxWatchSongFiles.Checked;
			INI.Instance.BrowserIgnoreCase =
				CheckBoxBrowseIgnoreCase.Checked;
			INI.Instance.DontDeleteFiles =
				CheckBoxDontDeleteFiles.Checked;
			INI.Instance.ImportOnlyMpx =
				CheckBoxImportOnlyMpx.Checked;

			{
				// Rebuilt from None, so unchecked options are cleared rather than merged with the
				// old value; Album and FileSize checked gives Album | FileSize.
				SongFinder.FindOptions sf = SongFinder.FindOptions.None;
				if ( CheckBoxSongFindOptionTitle.Checked )
				{
					sf |= SongFinder.FindOptions.Title;
				}
				if ( CheckBoxSongFindOptionAlbum.Checked )
				{
					sf |= SongFinder.FindOptions.Album;
				}
				if ( CheckBoxSongFindOptionArtist.Checked )
				{
					sf |= SongFinder.FindOptions.Artist;
				}
				if ( CheckBoxSongFindOptionComposer.Checked )
				{
					sf |= SongFinder.FindOptions.Composer;
				}
				if ( CheckBoxSongFindOptionFileSize.Checked )
				{
					sf |= SongFinder.FindOptions.FileSize;
				}
				if ( CheckBoxSongFindOptionTrackNumber.Checked )
				{
					sf |= SongFinder.FindOptions.TrackNumber;
				}
				if ( CheckBoxSongFindOptionMpegData.Checked )
				{
					sf |= SongFinder.FindOptions.MpegData;
				}
				INI.Instance.SongFindOptions = sf;
			}

			INI.Instance.SkipIfSongAlreadyExistsInPlayList =
				CheckBoxSkipIfAlreadyExistInPlayList.Checked;
			
			INI.Instance.AllowMultiInstance =
				CheckBoxAllowMultiInstance.Checked;
			
			// Player 指定
			if ( RadioButtonPlayerKBMP.Checked )
			{
				// Checked in the order KbMedia Player, Winamp, Other; if none is checked, the
				// final else stores Internal.
				INI.Instance.PlayerFactory.Type =
					INI.PlayerType.KbMediaPlayer;
			}
			else if ( RadioButtonPlayerWinamp.Checked )
			{
				INI.Instance.PlayerFactory.Type =
					INI.PlayerType.Winamp2;
			}
			else if ( RadioButtonPlayerOther.Checked )
			{
				INI.Instance.PlayerFactory.Type =
					INI.PlayerType.Other;
			}
			else
			{
				INI.Instance.PlayerFactory.Type =
					INI.PlayerType.Internal;
			}
			// Stored even when their panel is disabled, so values for an unselected player are
			// kept.
			INI.Instance.PlayerFactory.WinampPath =
				TextBoxWinampPath.Text;
			INI.Instance.PlayerFactory.OtherPlayerPath =
				TextBoxOtherPlayerPath.Text;
			INI.Instance.PlayerFactory.OtherPlayerEnqueueArg =
				TextBoxOtherPlayerEnqueueArg.Text;
			INI.Instance.PlayerFactory.OtherPlayerPlayArg =
				TextBoxOtherPlayerPlayArg.Text;
			INI.Instance.PlayerFactory.OtherPlayerUseM3uPlaylist =
				CheckBoxOtherPlayerUseM3uPlaylist.Checked;

			INI.Instance.PlayerFactory.EnqueueOnDoubleClick =
				CheckBoxEnqueueOnDoubleClick.Checked;

			INI.Instance.ExternalTagEditorPath =
				TextBoxTagEditorPath.Text;

			INI.Instance.ImportWindowSeeThrough =
				CheckBoxImportWindowSeeThrough.Checked;
			INI.Instance.ImportWindowSeeThroughPercent =
				(int) NumericUpDownImportWindowSeeThroughPercent.Value;

			// Only these three settings are pushed to the live database; the rest take effect only
			// through INI.Instance. They are read back from INI so both hold identical values.
			if ( XPodDb != null )
			{
				XPodDb.WatchSongFiles = INI.Instance.WatchSongFiles;
				XPodDb.DontDeleteFiles = INI.Instance.DontDeleteFiles;
				XPodDb.SongFinderOptions = INI.Instance.SongFindOptions;
			}
		}

		/// <summary>
		/// Values are tab indexes in TabControlMain, whose order is tabPage1 (global), tabPage4
		/// (import), tabPage2 (transfer), tabPage3 (browse), tabPage5, tabPage6.
		/// Reordering the tabs changes which page each value opens.
		/// </summary>
		public enum Page
		{
			Global = 0,
			Transfer = 2,
			Browse = 3,
			Import = 1
		}

		/// <summary>
		/// Selects the tab whose index equals the enum value, e.g. Page.Transfer gives index 2, the
		/// transfer tab.
		/// </summary>
		public void SetPage( Page page )
		{
			TabControlMain.SelectedIndex = (int) page;
		}

		/// <summary>
		/// Each of the seven find-option handlers re-evaluates the same dependent state.
		/// </summary>
		private void CheckBoxSongFindOptionTitle_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}

		private void CheckBoxSongFindOptionArtist_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}

		private void CheckBoxSongFindOptionAlbum_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}

		private void CheckBoxSongFindOptionTrackNumber_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}

		private void CheckBoxSongFindOptionComposer_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}

		private void CheckBoxSongFindOptionFileSize_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}

		private void CheckBoxSongFindOptionMpegData_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}

		/// <summary>
		/// Worked case: with all seven find options off, the skip box is disabled and unchecked.
		/// Checking Title enables it again but leaves it unchecked, so its earlier value is not
		/// restored.
		/// </summary>
		private void UpdateControlState()
		{
			CheckBoxSkipIfAlreadyExistInPlayList.Enabled =
				(    CheckBoxSongFindOptionAlbum.Checked
				  || CheckBoxSongFindOptionArtist.Checked
				  || CheckBoxSongFindOptionComposer.Checked
				  || CheckBoxSongFindOptionFileSize.Checked
				  || CheckBoxSongFindOptionMpegData.Checked
				  || CheckBoxSongFindOptionTitle.Checked
				  || CheckBoxSongFindOptionTrackNumber.Checked );
			if ( CheckBoxSkipIfAlreadyExistInPlayList.Enabled == false )
			{
				CheckBoxSkipIfAlreadyExistInPlayList.Checked = false;
			}

			// Both panels are disabled first, then at most one is re-enabled; with KbMedia Player
			// or Internal selected, both stay disabled.
			PanelWinampOptions.Enabled = false;
			PanelOtherPlayerOptions.Enabled = false;
			if ( RadioButtonPlayerWinamp.Checked )
			{
				PanelWinampOptions.Enabled = true;
			}
			else if ( RadioButtonPlayerOther.Checked )
			{
				PanelOtherPlayerOptions.Enabled = true;
			}
		}

		/// <summary>
		/// The label's visible text is itself the target passed to the shell, so it must stay a
		/// complete URL; any launch failure is swallowed.
		/// </summary>
		private void LinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string link = ((LinkLabel) sender).Text;
			try
			{
				System.Diagnostics.Process.Start( link );
			}
			catch (Exception)
			{
			}
		}

		private void tabPage5_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// The one OpenFileDialog is shared by three buttons, so FileName and Title are reset on
		/// each use; the text box changes only when the user confirms.
		/// </summary>
		private void ButtonBrowseWinamp_Click(object sender, System.EventArgs e)
		{
			openFileDialogExeBrowse.FileName = TextBoxWinampPath.Text;
			openFileDialogExeBrowse.Title = "Winamp の場所を指定";
			if ( openFileDialogExeBrowse.ShowDialog() == DialogResult.OK )
			{
				TextBoxWinampPath.Text = openFileDialogExeBrowse.FileName;
			}
		}

		private void ButtonBrowseOtherPlayer_Click(object sender, System.EventArgs e)
		{
			openFileDialogExeBrowse.FileName = TextBoxOtherPlayerPath.Text;
			openFileDialogExeBrowse.Title = "再生アプリケーションの場所を指定";
			if ( openFileDialogExeBrowse.ShowDialog() == DialogResult.OK )
			{
				TextBoxOtherPlayerPath.Text = openFileDialogExeBrowse.FileName;
			}
		}

		private void ButtonBrowseTagEditor_Click(object sender, System.EventArgs e)
		{
			openFileDialogExeBrowse.FileName = TextBoxTagEditorPath.Text;
			openFileDialogExeBrowse.Title = "タグ編集アプリケーションの場所を指定";
			if ( openFileDialogExeBrowse.ShowDialog() == DialogResult.OK )
			{
				TextBoxTagEditorPath.Text = openFileDialogExeBrowse.FileName;
			}
		}

		/// <summary>
		/// Shared by all four player radios; one switch raises it for both the old and the new
		/// radio. Running twice is harmless, as the state is recomputed from scratch.
		/// </summary>
		private void Player_CheckChanged(object sender, System.EventArgs e)
		{
			UpdateControlState();
		}
	}
}
