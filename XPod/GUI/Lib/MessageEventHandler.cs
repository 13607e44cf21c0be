namespace XPod.GUI.Lib
{
	/// <summary>
	/// メッセージハンドラの宣言。
	/// </summary>
	public delegate void MessageEventHandler(object sender,MessageEventArgs e);
}
