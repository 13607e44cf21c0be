/*
 * Event argument carrying text; a null message is stored as "", so Message never returns null.
 */
using System;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// MessageEventArgs
	/// </summary>
	public class MessageEventArgs : EventArgs
	{
		private string m_Message;

		public string Message
		{
			get
			{
				return m_Message;
			}
		}
		
		public MessageEventArgs( string message )
		{
			if( message == null )
			{
				message = "";
			}
			m_Message = message;
		}
	}
}
