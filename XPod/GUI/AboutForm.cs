/*
 * Shows the product name and version and a sorted list of the full names of the assemblies loaded
 * into the current application domain, one per line. The constructor turns the whole link label
 * text into a single link whose data is that same text. A link click passes that text to
 * Process.Start. The OK button closes the form. Escape sets DialogResult to OK, which also ends
 * the form when it is shown modally.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace XPod.GUI
{
    /// <summary>
    /// AboutForm の概要の説明です。
    /// </summary>
    public partial class AboutForm : Form
    {
        private System.Windows.Forms.Label LabelProductName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox TextBoxVersions;
        private System.Windows.Forms.Button ButtonOK;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel LinkLabelOfficialSite;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;

        public AboutForm()
        {
            //
            // Windows フォーム デザイナ サポードに必要です。
            //
            InitializeComponent();

            // The link spans characters 0 through Text.Length and carries the label's own text as
            // LinkData, so the click handler opens exactly what the label displays.
            LinkLabelOfficialSite.Links.Add(0, LinkLabelOfficialSite.Text.Length, LinkLabelOfficialSite.Text);
        }

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the managed components are released when called from Dispose(); on the
            // finalizer path only the base class runs.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void ButtonOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void AboutForm_Load(object sender, System.EventArgs e)
        {
            // Two spaces precede "version:", so the label reads "ProductName  version:
            // ProductVersion".
            LabelProductName.Text = Application.ProductName + "  version: " + Application.ProductVersion;

            ArrayList list = new ArrayList();

            // Only assemblies already loaded when the form loads are listed; assemblies loaded
            // later do not appear.
            foreach (Assembly assm in AppDomain.CurrentDomain.GetAssemblies())
            {
                list.Add(assm.FullName);
            }
            // Converts to a typed string array so Array.Sort uses string comparison; full names
            // begin with the simple name, so the list is ordered by assembly name.
            string[] _list = (string[])list.ToArray(typeof(string));
            Array.Sort(_list);

            StringBuilder buff = new StringBuilder();

            foreach (string t in _list)
            {
                buff.Append(t);
                // A multiline TextBox needs CRLF to break lines; the last entry also ends with a
                // line break.
                buff.Append("\r\n");
            }

            this.TextBoxVersions.Text = buff.ToString();
        }

        private void LinkLabelOfficialSite_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Guards against a link that was added without data.
            if (e.Link.LinkData != null)
            {
                System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
            }
        }

        private void AboutForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    // Only Escape is handled; other keys fall through unchanged.
                    this.DialogResult = DialogResult.OK;
                    break;

                default:
                    break;
            }
        }
    }
}
