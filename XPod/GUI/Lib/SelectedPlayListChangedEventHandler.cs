using XPod.Core;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// プレイリスト選択変更ハンドラの宣言。
	/// </summary>
	public delegate void SelectedPlayListChangedEventHandler(
		object sender,SimplePlayListEventArgs e);
}
