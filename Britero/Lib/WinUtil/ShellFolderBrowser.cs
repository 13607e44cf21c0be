/*
 * Wraps the WinForms folder dialog behind flag-based settings: Title becomes the dialog's
 * description, the NoNewFolderButton flag hides the new-folder button, and a confirmed choice is
 * kept in FolderPath.
 */
using System;
using System.Windows.Forms;

namespace Britero.Lib.WinUtil
{
	/// <summary>
	/// フォルダ選択ダイアログの BIF_ フラグです。
	/// </summary>
	[Flags]
	public enum BrowseFlags
	{
		ReturnOnlyFSDirs	= 0x0001,
		NoNewFolderButton	= 0x0200,
	}

	/// <summary>
	/// シェルのフォルダ選択ダイアログです (WinForms の FolderBrowserDialog で表示します)。
	/// </summary>
	public class ShellFolderBrowser
	{
		private BrowseFlags m_BrowseFlags = BrowseFlags.ReturnOnlyFSDirs;
		private string m_Title = "";
		/// <summary>
		/// Holds the last confirmed folder and starts empty; a cancelled dialog leaves the previous
		/// value in place.
		/// </summary>
		private string m_FolderPath = "";

		public BrowseFlags BrowseFlags
		{
			get { return m_BrowseFlags; }
			set { m_BrowseFlags = value; }
		}

		public string Title
		{
			get { return m_Title; }
			set { m_Title = value == null ? "" : value; }
		}

		public string FolderPath
		{
			get { return m_FolderPath; }
		}

		/// <summary>
		/// ダイアログを表示し、フォルダが選ばれたら true を返します。
		/// </summary>
		public bool ShowDialog(IWin32Window owner)
		{
			// The dialog is disposed on every return path.
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.Description = Title;
				dlg.ShowNewFolderButton = (BrowseFlags & BrowseFlags.NoNewFolderButton) == 0;
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return false;
				m_FolderPath = dlg.SelectedPath;
				return true;
			}
		}
	}
}
