using XPod.Core;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// 曲の削除が確定したことを知らせるイベントのハンドラを表す
	/// </summary>
	public delegate void SongsDeleteEventHandler(
		object sender,SongsDeleteEventArgs e);
}
