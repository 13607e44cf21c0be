namespace XPod.Core
{
	///<summary>ファイルシステムの変更を監視するクラス。</summary>
	public class FileMonitor
	{
		///<summary>コンストラクタ</summary>
		public FileMonitor(string path)
		{
		}
	}
}
