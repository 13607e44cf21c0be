using System;
using System.Text;

namespace Britero.Lib.WinUtil
{
    /// <summary>
    /// FolderTree のイベントで使用される引数を定義しています。
    /// </summary>
    public class FolderSelChangedEventArgs : EventArgs, IDisposable
    {
        /// <summary>
        /// This object owns the PIDL: Dispose frees it, after which neither CurSelFolderPidl nor
        /// CurSelFolderPath may be used.
        /// </summary>
        private IntPtr pidlNewSelect;

        ///<overloads><summary>
        /// <see cref="FolderSelChangedEventArgs"/> クラスのインスタンスを初期化します。
        ///</summary></overloads>
        ///
        ///<summary>
        /// <see cref="FolderSelChangedEventArgs"/> クラスのインスタンスを初期化 します。
        ///</summary>
        internal FolderSelChangedEventArgs(IntPtr pidlNewSelect)
        {
            this.pidlNewSelect = pidlNewSelect;
        }

        ///<summary>
        /// 新しく選択されたフォルダの PIDL を取得します。
        ///</summary>
        public IntPtr CurSelFolderPidl {get {return this.pidlNewSelect;}}

        ///<summary>
        /// 新しく選択されたフォルダのパスを取得します。
        ///</summary>
        public string CurSelFolderPath
        {
            get
            {
                // SHGetPathFromIDList needs a buffer of at least MAX_PATH characters.
                StringBuilder buf = new StringBuilder(Win32Api.MAX_PATH);
                ShellUtil.SHGetPathFromIDList(this.pidlNewSelect, buf);
                return buf.ToString();
            }
        }

        ///<summary>
        /// <see cref="FolderSelChangedEventArgs"/> クラスにより使用されているアンマネージリソースを解放します。
        ///</summary>
        public void Dispose()
        {
            // After this the value handed out by CurSelFolderPidl no longer points to valid
            // memory.
            ShellUtil.SHMemFree(this.pidlNewSelect);
        }
    }
}
