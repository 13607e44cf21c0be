/*
 * Declares the COM types of the shell shortcut object and a few shell API calls. The ComImport
 * class ShellLink can be created with new and cast to IShellLinkW, IShellLinkA or IPersistFile,
 * which together read, edit, load and save a shortcut; the W and A interfaces differ only in
 * string marshaling. Icons from ExtractIcon are released with DestroyIcon, and ID lists are turned
 * into paths with SHGetPathFromIDList and freed with SHMemFree.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Britero.Lib.WinUtil
{
	/// <summary>
	/// シェルの COM 定義と API です。
	/// </summary>
	public class ShellUtil
	{
		private ShellUtil()
		{
		}

		[ComImport, Guid("00021401-0000-0000-C000-000000000046")]
		public class ShellLink
		{
		}

		/// <summary>
		/// Methods of an imported IUnknown-based interface are called by slot position, so their
		/// order here must match the native interface exactly; reordering or removing one calls the
		/// wrong method.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
		public interface IShellLinkW
		{
			/// <summary>
			/// The caller passes a StringBuilder whose capacity is at least size characters, and
			/// the native side writes into it.
			/// </summary>
			void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int size, IntPtr findData, int flags);
			void GetIDList(out IntPtr pidl);
			void SetIDList(IntPtr pidl);
			void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int size);
			void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);
			void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder dir, int size);
			void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string dir);
			void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder args, int size);
			void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string args);
			void GetHotkey(out short hotkey);
			void SetHotkey(short hotkey);
			void GetShowCmd(out int showCmd);
			void SetShowCmd(int showCmd);
			void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder iconPath, int size, out int icon);
			void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string iconPath, int icon);
			void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string relPath, int reserved);
			void Resolve(IntPtr hwnd, int flags);
			void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214EE-0000-0000-C000-000000000046")]
		public interface IShellLinkA
		{
			void GetPath([Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder file, int size, IntPtr findData, int flags);
			void GetIDList(out IntPtr pidl);
			void SetIDList(IntPtr pidl);
			void GetDescription([Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder name, int size);
			void SetDescription([MarshalAs(UnmanagedType.LPStr)] string name);
			void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder dir, int size);
			void SetWorkingDirectory([MarshalAs(UnmanagedType.LPStr)] string dir);
			void GetArguments([Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder args, int size);
			void SetArguments([MarshalAs(UnmanagedType.LPStr)] string args);
			void GetHotkey(out short hotkey);
			void SetHotkey(short hotkey);
			void GetShowCmd(out int showCmd);
			void SetShowCmd(int showCmd);
			void GetIconLocation([Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder iconPath, int size, out int icon);
			void SetIconLocation([MarshalAs(UnmanagedType.LPStr)] string iconPath, int icon);
			void SetRelativePath([MarshalAs(UnmanagedType.LPStr)] string relPath, int reserved);
			void Resolve(IntPtr hwnd, int flags);
			void SetPath([MarshalAs(UnmanagedType.LPStr)] string file);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000010B-0000-0000-C000-000000000046")]
		public interface IPersistFile
		{
			void GetClassID(out Guid classID);
			/// <summary>
			/// PreserveSig returns the HRESULT instead of throwing: 0 (S_OK) means unsaved changes
			/// and 1 (S_FALSE) means none. The other methods throw on a failure HRESULT.
			/// </summary>
			[PreserveSig]
			int IsDirty();
			/// <summary>
			/// mode takes STGM flags such as Win32Api.STGM_READ.
			/// </summary>
			void Load([MarshalAs(UnmanagedType.LPWStr)] string fileName, int mode);
			/// <summary>
			/// When remember is true, the object takes fileName as its current file.
			/// </summary>
			void Save([MarshalAs(UnmanagedType.LPWStr)] string fileName, [MarshalAs(UnmanagedType.Bool)] bool remember);
		}

		/// <summary>
		/// 特殊フォルダの ID です。
		/// </summary>
		public enum CSIDL
		{
			SENDTO = 0x0009,
		}

		/// <summary>
		/// 特殊フォルダのパスを返します。
		/// </summary>
		public static string GetSpecialFolderPath(CSIDL csidl)
		{
			// Environment.SpecialFolder の値は CSIDL と同じです
			return Environment.GetFolderPath((Environment.SpecialFolder)csidl);
		}

		/// <summary>
		/// With CharSet.Auto, the Unicode entry point is used on Windows NT platforms; returned
		/// icon handles are released with DestroyIcon.
		/// </summary>
		[DllImport("shell32", CharSet=CharSet.Auto)]
		public static extern IntPtr ExtractIcon(IntPtr hInst, string exeFileName, int iconIndex);

		[DllImport("user32")]
		public static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// path needs room for at least Win32Api.MAX_PATH characters; false means the ID list has
		/// no file system path.
		/// </summary>
		[DllImport("shell32", CharSet=CharSet.Auto)]
		public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

		/// <summary>
		/// シェルが割り当てたメモリ (ITEMIDLIST など) を解放します。
		/// </summary>
		public static void SHMemFree(IntPtr ptr)
		{
			// The shell allocates ID lists with the COM task allocator, and FreeCoTaskMem releases
			// memory from that allocator.
			Marshal.FreeCoTaskMem(ptr);
		}
	}
}
