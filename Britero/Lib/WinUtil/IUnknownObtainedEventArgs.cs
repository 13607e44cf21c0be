using System;

namespace Britero.Lib.WinUtil
{
    /// <summary>
    /// FolderOpenDialog のイベントで使用される引数を定義しています。
    /// </summary>
    public class IUnknownObtainedEventArgs : EventArgs
    {
        /// <summary>
        /// Kept untyped so a handler can cast it to whichever COM interface it needs. Nothing in
        /// this class releases it.
        /// </summary>
        private object siteUnknown;

        ///<overloads><summary>
        ///<see cref="IUnknownObtainedEventArgs"/> クラスのインスタンスを初 期化します。
        ///</summary></overloads>
        ///
        ///<summary>
        /// <see cref="IUnknownObtainedEventArgs"/> クラスのインスタンスを初 期化します。
        ///</summary>
        internal IUnknownObtainedEventArgs(object siteUnknown)
        {
            this.siteUnknown = siteUnknown;
        }

        /// <summary>
        /// フォルダ一覧ウインドウを管理している IUnknown インターフェースを取得 します。
        /// </summary>
        public object SiteUnknown {get {return this.siteUnknown;}}
    }
}
