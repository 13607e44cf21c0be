using System.Windows.Forms;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// MyClipboard の概要の説明です。
	/// </summary>
	public class MyClipboard
	{
		private MyClipboard(){
		}
	
		/// <summary>
		/// Keeps the caller's own object as well, because only the copy from GetDataObject goes
		/// onto the system clipboard.
		/// </summary>
		public static void Set(DataObjectEx data){
			Clipboard.SetDataObject(data.GetDataObject());
			lastCopied = data;
		}

		public static void Set(string text){
			DataObject a = new DataObject();	
			a.SetData(DataFormats.UnicodeText, true, text);
			Clipboard.SetDataObject(a);
		}

		public static DataObjectEx GetDataObjectEx(){
			DataObjectEx a = new DataObjectEx(Clipboard.GetDataObject());

			// When the clipboard holds our own data, the object kept at copy time stands in for
			// the one read back, so this can return null after ClearIfMine.
			if (a.Mine){
				a = lastCopied;
			}

			return a;
		}
		
		private static DataObjectEx lastCopied = null;

		public static void ClearIfMine(){
			// The clipboard itself is read, since the kept object may already be gone.
			if (new DataObjectEx(Clipboard.GetDataObject()).Mine){
				lastCopied = null;
				// Only clears the clipboard while it still holds our data, so text copied by
				// another program is left alone.
				Clipboard.SetDataObject("");
			}
		}
	}
}
