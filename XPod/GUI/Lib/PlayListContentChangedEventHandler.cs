using XPod.Core;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// プレイリスト内容変更ハンドラの宣言。
	/// </summary>
	public delegate void PlayListContentChangedEventHandler(
		object sender,SimplePlayListEventArgs e);
}
