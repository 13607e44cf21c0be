/*
 * Lets the user choose an export directory and a file name pattern built from variable tokens. On
 * Load the directory text and the window geometry are restored from INI.Instance, and on Closing
 * they are written back. The token combo box is filled from the static VARIABLES table, and each
 * item displays through ToString. The browse button replaces the directory text only when the
 * folder dialog is confirmed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Britero.Lib.WinUtil;

namespace XPod.GUI
{
	/// <summary>
    /// ExportForm の概要の説明です。
	/// </summary>
	public class ExportForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox TextBoxExportPath;
        private System.Windows.Forms.Button ButtonBrowseExportPath;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.Button ButtonDoExport;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox TextBoxFilename;
        private System.Windows.Forms.ComboBox ComboBoxVariables;
        private System.Windows.Forms.Button ButtonAddVariable;
		/// <summary>
        /// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ExportForm()
		{
			//
            // Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
        /// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ExportForm));
            this.label1 = new System.Windows.Forms.Label();
            this.TextBoxExportPath = new System.Windows.Forms.TextBox();
            this.ButtonBrowseExportPath = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ButtonAddVariable = new System.Windows.Forms.Button();
            this.ComboBoxVariables = new System.Windows.Forms.ComboBox();
            this.TextBoxFilename = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ButtonDoExport = new System.Windows.Forms.Button();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 12);
            this.label1.Name = "label1";
            this.label1.TabIndex = 1;
            this.label1.Text = "エクスポート先(&P):";
            // 
            // TextBoxExportPath
            // 
            this.TextBoxExportPath.AllowDrop = true;
            this.TextBoxExportPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxExportPath.Location = new System.Drawing.Point(96, 8);
            this.TextBoxExportPath.Name = "TextBoxExportPath";
            this.TextBoxExportPath.Size = new System.Drawing.Size(408, 19);
            this.TextBoxExportPath.TabIndex = 2;
            this.TextBoxExportPath.Text = "";
            this.TextBoxExportPath.DragDrop += new System.Windows.Forms.DragEventHandler(this.TextBoxExportPath_DragDrop);
            this.TextBoxExportPath.DragEnter += new System.Windows.Forms.DragEventHandler(this.TextBoxExportPath_DragEnter);
            // 
            // ButtonBrowseExportPath
            // 
            this.ButtonBrowseExportPath.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.ButtonBrowseExportPath.Location = new System.Drawing.Point(508, 8);
            this.ButtonBrowseExportPath.Name = "ButtonBrowseExportPath";
            this.ButtonBrowseExportPath.Size = new System.Drawing.Size(68, 20);
            this.ButtonBrowseExportPath.TabIndex = 3;
            this.ButtonBrowseExportPath.Text = "参照(&B)...";
            this.ButtonBrowseExportPath.Click += new System.EventHandler(this.ButtonBrowseExportPath_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ButtonAddVariable);
            this.panel1.Controls.Add(this.ComboBoxVariables);
            this.panel1.Controls.Add(this.TextBoxFilename);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.ButtonDoExport);
            this.panel1.Controls.Add(this.TextBoxExportPath);
            this.panel1.Controls.Add(this.ButtonBrowseExportPath);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(584, 96);
            this.panel1.TabIndex = 0;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // ButtonAddVariable
            // 
            this.ButtonAddVariable.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.ButtonAddVariable.Location = new System.Drawing.Point(376, 32);
            this.ButtonAddVariable.Name = "ButtonAddVariable";
            this.ButtonAddVariable.Size = new System.Drawing.Size(68, 23);
            this.ButtonAddVariable.TabIndex = 6;
            this.ButtonAddVariable.Text = "←追加(&A)";
            // 
            // ComboBoxVariables
            // 
            this.ComboBoxVariables.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.ComboBoxVariables.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxVariables.ItemHeight = 12;
            this.ComboBoxVariables.Location = new System.Drawing.Point(448, 32);
            this.ComboBoxVariables.Name = "ComboBoxVariables";
            this.ComboBoxVariables.Size = new System.Drawing.Size(128, 20);
            this.ComboBoxVariables.TabIndex = 7;
            // 
            // TextBoxFilename
            // 
            this.TextBoxFilename.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxFilename.Location = new System.Drawing.Point(96, 32);
            this.TextBoxFilename.Name = "TextBoxFilename";
            this.TextBoxFilename.Size = new System.Drawing.Size(272, 19);
            this.TextBoxFilename.TabIndex = 5;
            this.TextBoxFilename.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 36);
            this.label2.Name = "label2";
            this.label2.TabIndex = 4;
            this.label2.Text = "ファイル名(&N): ";
            // 
            // ButtonDoExport
            // 
            this.ButtonDoExport.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.ButtonDoExport.Location = new System.Drawing.Point(424, 64);
            this.ButtonDoExport.Name = "ButtonDoExport";
            this.ButtonDoExport.Size = new System.Drawing.Size(140, 23);
            this.ButtonDoExport.TabIndex = 9;
            this.ButtonDoExport.Text = "エクスポート実行! (&X)";
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 347);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
                                                                                          this.statusBarPanel1});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(584, 22);
            this.statusBar1.TabIndex = 10;
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanel1.Width = 568;
            // 
            // ExportForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(584, 369);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 200);
            this.Name = "ExportForm";
            this.ShowInTaskbar = false;
            this.Text = "エクスポート";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ExportForm_Closing);
            this.Load += new System.EventHandler(this.ExportForm_Load);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            this.ResumeLayout(false);

        }

		#endregion

        /// <summary>
        /// Runs before the form is first shown, so the restored position and size take effect
        /// without a visible jump.
        /// </summary>
        private void ExportForm_Load(object sender, System.EventArgs e)
        {
            TextBoxExportPath.Text = INI.Instance.ExportPath;
            RestoreWindowState();	
            MakeVariables();        
            UpdateControlState();
        }

        private void ExportForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saved as typed, even if it is empty or not an existing directory.
            INI.Instance.ExportPath = TextBoxExportPath.Text;
            SaveWindowState();
        }
        private void SaveWindowState()
        {
            // The maximized flag is written first and the form is then set to Normal, so the
            // position and size written next are the normal bounds and not the maximized ones.
            INI.Instance.Export["maximized"].Write(WindowState == FormWindowState.Maximized);
            WindowState = FormWindowState.Normal;

            INI.Instance.Export["left"].Write(Left);
            INI.Instance.Export["top"].Write(Top);

            // The client size is stored, not the outer size, to match RestoreWindowState, which
            // sets ClientSize.
            INI.Instance.Export["width"].Write(ClientSize.Width);
            INI.Instance.Export["height"].Write(ClientSize.Height);
        }
        private void RestoreWindowState()
        {
            // A missing key gives 0, and a negative value is clamped, so a saved left of -20
            // restores as 0.
            Left = INI.Instance.Export["left"].GetInt32(0);
            if( Left < 0 )
                Left = 0;
            Top = INI.Instance.Export["top"].GetInt32(0);
            if( Top < 0 )
                Top = 0;

            // Defaults to a 200 by 200 client area; the form's MinimumSize of 400 by 200 still
            // applies to the outer size.
            Size size = new Size( 
                INI.Instance.Export["width"].GetInt32(200), 
                INI.Instance.Export["height"].GetInt32(200) 
                );
            ClientSize = size;
            // Maximizing comes after the normal bounds are set, so un-maximizing returns to the
            // saved bounds.
            if (INI.Instance.Export["maximized"].GetBool(false))
                WindowState = FormWindowState.Maximized;

            Refresh();
        }

        private void UpdateControlState()
        {
        }

        #region バリアブル

        /// <summary>
        /// Each entry pairs a token with its label, and the combo box shows them through ToString,
        /// for example "T タイトル".
        /// </summary>
        private static readonly VariableItem[] VARIABLES = new VariableItem[]{
                                                      new VariableItem("T", "タイトル"),
                                                      new VariableItem("A", "アルバム"),
                                                      new VariableItem("R", "アーティスト"),
                                                      new VariableItem("N", "トラック"),
                                                      new VariableItem("N:00", "トラック（２桁）"),
                                                      new VariableItem("G", "ジャンル"),
            new VariableItem("\\", "ディレクトリ区切り"),
                                                      new VariableItem("F", "ファイル名"),
                                                  };

        /// <summary>
        /// An immutable token and label pair; the constructor rejects null for either value.
        /// </summary>
        private class VariableItem
        {
            private string m_Variable;
            private string m_Description;

            public string Variable
            {
                get{ return m_Variable; }
            }

            public string Description
            {
                get{ return m_Description; }
            }

            public VariableItem(string variable, string description)
            {
                if (variable == null)
                {
                    throw Britero.Lib.EF.ArgumentNullException("variable");
                }
                if (description == null)
                {
                    throw Britero.Lib.EF.ArgumentNullException("description");
                }

                m_Variable = variable;
                m_Description = description;
            }

            public override string ToString()
            {
                // The combo box has no DisplayMember set, so this text is what each item shows.
                return string.Format("{0} {1}", Variable, Description);
            }
        }


        /// <summary>
        /// バリアブルをコンボボックスにセットします。
        /// </summary>
        private void MakeVariables()
        {
            // Clearing first keeps a repeated Load from adding every token twice.
            ComboBoxVariables.Items.Clear();

            foreach (VariableItem item in VARIABLES)
            {
                ComboBoxVariables.Items.Add(item);
            }
        }

        private void ButtonBrowseExportPath_Click(object sender, EventArgs e)
        {
            ShellFolderBrowser fb = new ShellFolderBrowser();
            fb.BrowseFlags = BrowseFlags.ReturnOnlyFSDirs;
            fb.Title = "エクスポート先のディレクトリを指定して下さい";
            // The path is replaced only when the dialog returns true, so cancelling keeps the
            // existing text.
            if (fb.ShowDialog(this))
            {
                TextBoxExportPath.Text = fb.FolderPath;
            }
        }

        #endregion


        private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
        
        }

        private void TextBoxExportPath_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
        
        }

        private void TextBoxExportPath_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
        
        }
    }
}
