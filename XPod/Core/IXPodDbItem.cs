namespace XPod.Core
{
	/// <summary>
	/// XPodDb に属していることを表現する C# インターフェイスです。
	/// </summary>
	public interface IXPodDbItem
	{
		/// <summary>
		/// XPodDb を取得します。
		/// </summary>
		XPodDb MasterDatabase { get; }
	}
}
