/*
 * Exposes the iPod connection state, its database, folder info and change events.
 */
using System;

namespace XPod.GUI
{
	public interface IImportTarget
	{
		bool IPodConnected { get; }
		XPod.Core.XPodDb XPodDb { get; }
		XPod.GUI.Lib.FolderInfo CurrentFolderInfo { get; }
		XPod.GUI.Lib.FolderInfo IPodFolderInfo { get; }
		event System.EventHandler XPodDbChanged;
		event System.EventHandler FolderInfoChanged;
	}
}
