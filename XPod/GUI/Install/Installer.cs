/*
 * Setup-time installer, picked up through RunInstaller, that puts a shortcut to this assembly's
 * executable in the user's SendTo folder on install and deletes it on rollback or uninstall. An
 * install-time failure is shown in a warning box and the install goes on. Rollback and uninstall
 * swallow every error. Removal finds the shortcut under the same fixed name used for creation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;
using System.Windows.Forms;

using System.IO;
using Britero.Lib.WinUtil;

namespace XPod.GUI.Install
{
	/// <summary>
	/// Installer
	/// </summary>
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Installer()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// インストール時に呼ばれる
		/// </summary>
		/// <param name="stateSaver"></param>
		public override void Install(IDictionary stateSaver)
		{
			// The base install runs first. Any failure after it is only shown to the user, so the
			// setup still completes.
			base.Install( stateSaver );
			
			try
			{
				Install();
			}
			catch( Exception ex )
			{
				MessageBox.Show( ex.Message + "\n\nインストールは続行します。", "K/Ki", MessageBoxButtons.OK, MessageBoxIcon.Warning );
			}
		}

		/// <summary>
		/// インストールコミット時に呼ばれる
		/// </summary>
		/// <param name="stateSaver"></param>
		public override void Commit(IDictionary stateSaver)
		{
			base.Commit( stateSaver );
		}

		/// <summary>
		/// インストールロールバック時に呼ばれる
		/// </summary>
		/// <param name="stateSaver"></param>
		public override void Rollback(IDictionary stateSaver)
		{
			try
			{
				base.Rollback( stateSaver );
				
				// Any exception here, from the base call or removal, is discarded so that rollback
				// cannot fail.
				RemoveShortcuts();
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// アンインストール時に呼ばれる
		/// </summary>
		/// <param name="stateSaver"></param>
		public override void Uninstall(IDictionary stateSaver)
		{
			try
			{
				base.Uninstall( stateSaver );
				
				RemoveShortcuts();
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// インストール処理をする
		/// </summary>
		public void Install()
		{
			CreateShortcuts();
		}

		/// <summary>
		/// ショートカットを作る
		/// </summary>
		public void CreateShortcuts()
		{
			try
			{
				// CodeBase is a file URI; LocalPath turns it into a file-system path, which is
				// used as both the link target and the icon source.
				string exePath = (new System.Uri(this.GetType().Assembly.CodeBase)).LocalPath;
				string workDir = Path.GetDirectoryName( exePath );

				string sendtoPath = ShellUtil.GetSpecialFolderPath(ShellUtil.CSIDL.SENDTO);
				string shortcutPath = Path.Combine( sendtoPath, SHORTCUT_IMPORT_NAME );

				ShellLink link = new ShellLink( shortcutPath );

				link.TargetPath = exePath;
				link.Arguments = "";
				link.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
				link.IconFilePath = exePath;
				link.IconIndex = 0;
				link.Description = "K/Ki で iPod にインポートします";
				link.WorkingDirectory = workDir;
				
				link.Save();
			}
			catch( Exception )
			{
				// Every failure becomes this user-facing message, which Install(IDictionary) shows
				// in its warning box.
				throw new ApplicationException( "ショートカット作成中にエラーが発生しました。作成されないショートカットがあります。\nIE 6 をインストールすればこのエラーは発生しないと思います。" );
			}
		}

		/// <summary>
		/// ショートカットを削除する
		/// </summary>
		private void RemoveShortcuts()
		{
			try
			{
				// Install directory passed to setup as the "kkipath" parameter.
				string installPath = Context.Parameters["kkipath"];

				{
					string exePath = Path.Combine( installPath, "kki.exe" );
					string sendtoPath = ShellUtil.GetSpecialFolderPath(ShellUtil.CSIDL.SENDTO);
					string shortcutPath = Path.Combine( sendtoPath, SHORTCUT_IMPORT_NAME );

					try
					{
						// A missing shortcut or a delete error is ignored.
						File.Delete( shortcutPath );
					}
					catch( Exception )
					{
					}
				}
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// インポートのショートカット名
		/// </summary>
		private static readonly string SHORTCUT_IMPORT_NAME = "KKi でインポート.lnk";
	}
}
