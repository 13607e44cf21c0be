/*
 * Modal one-line text prompt. Show creates the form, fills in and selects the default text, and
 * runs it as a dialog over the parent. It reads the text before disposing the form, and returns
 * that text only when the dialog ended with OK, otherwise null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// InputBox の概要の説明です。
	/// </summary>
	public class InputBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox TextBox1;
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonCancel;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public InputBox()
		{
			//
			// ビューデザイナ サポートに必要です。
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
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InputBox));
			this.TextBox1 = new System.Windows.Forms.TextBox();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// TextBox1
			// 
			this.TextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.TextBox1.Location = new System.Drawing.Point(12, 8);
			this.TextBox1.Name = "TextBox1";
			this.TextBox1.Size = new System.Drawing.Size(412, 19);
			this.TextBox1.TabIndex = 0;
			this.TextBox1.Text = "";
			// 
			// ButtonOK
			// 
			this.ButtonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.ButtonOK.Location = new System.Drawing.Point(260, 32);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.TabIndex = 1;
			this.ButtonOK.Text = "OK";
			this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(348, 32);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 2;
			this.ButtonCancel.Text = "Cancel";
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// InputBox
			// 
			this.AcceptButton = this.ButtonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(440, 61);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.ButtonCancel,
																		  this.ButtonOK,
																		  this.TextBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "InputBox";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Enter triggers ButtonOK through AcceptButton, and Escape triggers ButtonCancel through
		/// CancelButton. Closing the window any other way also yields null.
		/// </summary>
		public static string Show(System.Windows.Forms.Form parent, string caption, string defaultValue)
		{
			InputBox dlg = new InputBox();
			dlg.Text = caption;
			dlg.TextBox1.Text = defaultValue;
			dlg.TextBox1.SelectAll();
			DialogResult result = dlg.ShowDialog(parent);
			string text = dlg.TextBox1.Text;
			dlg.Dispose();
			if(result != DialogResult.OK)
			{
				return null;
			}
			return text;
		}

		private void ButtonOK_Click(object sender, System.EventArgs e)
		{
			// Setting OK here is what makes Show return the typed text.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void ButtonCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
