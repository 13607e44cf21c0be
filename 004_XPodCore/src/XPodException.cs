using System;

namespace XPod.Core
{
	///<summary>XPod.Core 用の XException クラス</summary>
	public class XPodException : ApplicationException
	{
		///<summary>コンストラクタ</summary>
		public XPodException(string message) 
			: base(message)
		{
		}
		///<summary>コンストラクタ</summary>
		public XPodException(string message, Exception e) 
			: base(message, e)
		{
		}
	}
}
