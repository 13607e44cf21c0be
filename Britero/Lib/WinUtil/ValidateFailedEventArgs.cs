/*
 * Carries text that failed validation to an event handler, which may set DismissDialog to request
 * that the dialog close.
 */
namespace Britero.Lib.WinUtil
{
    /// <summary>
    /// FolderOpenDialog のイベントで使用される引数を定義しています。
    /// </summary>
    public class ValidateFailedEventArgs
    {
        private string invalidText;
        /// <summary>
        /// Defaults to false, so the dialog stays open unless a handler sets it to true.
        /// </summary>
        private bool dismissDialog = false;

        /// <summary>
        /// <see cref="ValidateFailedEventArgs"/>クラスのインスタンスを初期化し ます。
        /// </summary>
        internal ValidateFailedEventArgs(string invalidText)
        {
            this.invalidText = invalidText;
        }

        /// <summary>
        /// 無効なテキストを取得します。
        /// </summary>
        public string InvalidText {get {return this.invalidText;}}

        /// <summary>
        /// ダイアログを終了するかどうか取得または設定します。
        /// </summary>
        public bool DismissDialog
        {
            get {return this.dismissDialog;}
            set {this.dismissDialog = value;}
        }
    }
}
