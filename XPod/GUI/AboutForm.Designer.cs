namespace XPod.GUI
{
    public partial class AboutForm
    {
        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.LabelProductName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.TextBoxVersions = new System.Windows.Forms.TextBox();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.LinkLabelOfficialSite = new System.Windows.Forms.LinkLabel();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // LabelProductName
            // 
            this.LabelProductName.Location = new System.Drawing.Point(56, 12);
            this.LabelProductName.Name = "LabelProductName";
            this.LabelProductName.Size = new System.Drawing.Size(368, 16);
            this.LabelProductName.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(56, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(368, 16);
            this.label3.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(56, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 16);
            this.label2.TabIndex = 3;
            // 
            // LinkLabelOfficialSite
            // 
            this.LinkLabelOfficialSite.Location = new System.Drawing.Point(152, 52);
            this.LinkLabelOfficialSite.Name = "LinkLabelOfficialSite";
            this.LinkLabelOfficialSite.Size = new System.Drawing.Size(272, 16);
            this.LinkLabelOfficialSite.TabIndex = 4;
            this.LinkLabelOfficialSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelOfficialSite_LinkClicked);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 76);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(412, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "読み込まれているアセンブリ:";
            // 
            // TextBoxVersions
            // 
            this.TextBoxVersions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxVersions.Location = new System.Drawing.Point(12, 96);
            this.TextBoxVersions.Multiline = true;
            this.TextBoxVersions.Name = "TextBoxVersions";
            this.TextBoxVersions.ReadOnly = true;
            this.TextBoxVersions.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.TextBoxVersions.Size = new System.Drawing.Size(412, 160);
            this.TextBoxVersions.TabIndex = 6;
            this.TextBoxVersions.WordWrap = false;
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.ButtonOK.Location = new System.Drawing.Point(349, 264);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.TabIndex = 7;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // AboutForm
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(436, 297);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.ButtonOK,
                                                                          this.TextBoxVersions,
                                                                          this.label1,
                                                                          this.LinkLabelOfficialSite,
                                                                          this.label2,
                                                                          this.label3,
                                                                          this.LabelProductName,
                                                                          this.pictureBox1});
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "バージョン情報";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AboutForm_KeyDown);
            this.Load += new System.EventHandler(this.AboutForm_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
