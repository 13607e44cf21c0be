using System;
using System.Runtime.InteropServices;
using Britero.Lib;
using Britero.Lib.WinUtil;

namespace Britero.Sipc.Windows {
	/// <summary>
	/// Summary description for MemoryMappedFile.
	/// </summary>
	internal class MemoryMappedFile : IDisposable {
		public class MemoryMappedFileException : System.Exception {
			public MemoryMappedFileException(string message) : base(message) {}
		}
		private string m_Name;
		/// <summary>
		/// Name of this MomoryMappedFile
		/// </summary>
		public string Name {
			get {
				return m_Name;
			}
		}
		private IntPtr m_hFile = IntPtr.Zero;

		/// <summary>
		/// MemoryMappedFile クラスのインスタンスを初期化する。
		/// 既存でない場合、新規に作る。
		/// </summary>
		/// <param name="name">Memory Mapped Fileの名前</param>
		/// <param name="size">Memory Mapped Fileの大きさ</param>
		/// <exception cref="MemoryMappedFileException" />
		public MemoryMappedFile(string name, int size) {
			// The exception is built but not thrown, so a null name goes on into
			// CreateFileMapping.
			if (name == null) { EF.ArgumentNullException("name"); }
			m_Name = name;
			// Backed by the page file, not a disk file. If a mapping with this name already exists
			// it is opened instead and keeps its original size.
			m_hFile = Win32.MemoryMappedFile.CreateFileMapping(
					Win32Api.INVALID_HANDLE_VALUE,	// page file
					IntPtr.Zero,		// no security attributes
					(uint)Win32.MemoryMappedFile.PageProtection.ReadWrite, // pages is read/write access
					0,			// size: high 32-bits
					(uint)size, // size: low 32-bits
					name		// name of map object
				);

			if (m_hFile == IntPtr.Zero) {
				int code = Marshal.GetLastWin32Error();
				throw new MemoryMappedFileException(String.Format("メモリマップドファイルが作成できません。{0}:{1}", code, Win32Api.FormatMessage(code)));
			}
		}
		/// <summary>
		/// MemoryMappedFile クラスのインスタンスを初期化する。
		/// 既存の場合に面倒が無いように作られたが、
		/// 意外と使いにくかったので使わないようにした。
		/// </summary>
		/// <param name="name">Memory Mapped Fileの名前</param>
		/// <exception cref="MemoryMappedFileException" />
		public MemoryMappedFile(string name) {
			if (name == null) { EF.ArgumentNullException("name"); }
			m_Name = name;
			m_hFile = Win32.MemoryMappedFile.OpenFileMapping(
				(uint)Win32.MemoryMappedFile.FileMapRights.ReadWrite,
				0,
				name
			);
			if (m_hFile == IntPtr.Zero) {
				int code = Marshal.GetLastWin32Error();
				throw new MemoryMappedFileException(String.Format("メモリマップドファイルを開けません。{0}:{1}", code, Win32Api.FormatMessage(code)));
			}
		}
		/// <exception cref="MemoryMappedFileException"/>
		private void InnerClose() {
			// Closing twice is harmless because the handle is zeroed after the first close.
			if (m_hFile != IntPtr.Zero) {
				try {
					if (Win32Api.CloseHandle(m_hFile) == 0)	{
						int code = Marshal.GetLastWin32Error();
						throw new MemoryMappedFileException(String.Format("メモリマップドファイルを閉じる事ができません。{0}:{1}", code, Win32Api.FormatMessage(code)));
					}
				} finally {
					// Zeroed even when CloseHandle fails, so the finalizer does not try to close
					// the handle again.
					m_hFile = IntPtr.Zero;
				}
			}
		}
		/// <summary>
		/// 開いている場合、開きを閉じる。
		/// </summary>
		/// <exception cref="MemoryMappedFileException" />
		public void Close() {
			Dispose();
		}
		/// <summary>
		/// バイト列を メモリマップド ファイル(MMF) に設定する。
		/// </summary>
		/// <param name="buffer">バイト列</param>
		public void Set(byte[] buffer) {
			// A length of 0 maps the whole object, so a buffer longer than the mapping overruns
			// the view.
			IntPtr pData = Win32.MemoryMappedFile.MapViewOfFile(
				m_hFile,	// handle to mapping object
				(uint)Win32.MemoryMappedFile.FileMapMode.Write,	// read/write permission
				0,			// high-order 32 bits of file offset
				0,			// low-order 32 bits of file offset
				0			// number of bytes to map
			);
			if (pData == IntPtr.Zero) {
				int code = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				throw new MemoryMappedFileException(String.Format("メモリマップドファイルに書き込みできません。{0}:{1}", code, Win32Api.FormatMessage(code)));
			}
			// The view is unmapped even if the copy throws, so each Set leaves no view behind.
			try {
				// Copy data to shared data.
				Marshal.Copy(buffer, 0, pData, buffer.Length);
			} finally {
				// Unmap the file.
				Win32.MemoryMappedFile.UnmapViewOfFile(pData);
			}
		}
		/// <summary>
		/// メモリマップド ファイル(MMF) からバイト列を取得する。
		/// </summary>
		/// <param name="size">読み取るデータのサイズ。
		/// 通常設定した時に使用したバイト列と同じ大きさである必要がある。</param>
		/// <returns>バイト列</returns>
		public byte[] Get(int size) {
			// Zero and negative sizes are rejected, so the unchecked cast below never sees a
			// negative value.
			if (size <= 0) {
				throw EF.ArgumentOutOfRangeException("size", size, "1 以上を指定して下さい。");
			}
			// Maps the whole object; size must not exceed the mapping size, because the copy reads
			// exactly size bytes.
			IntPtr pData = Win32.MemoryMappedFile.MapViewOfFile(
				m_hFile,	// handle to mapping object
				(uint)Win32.MemoryMappedFile.FileMapMode.Read,	// read/write permission
				0,			// high-order 32 bits of file offset
				0,			// low-order 32 bits of file offset
				0			// number of bytes to map
			);
			if (pData == IntPtr.Zero) {
				int code = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				throw new MemoryMappedFileException(String.Format("メモリマップドファイルから読み込みできません。{0}:{1}", code, Win32Api.FormatMessage(code)));
			}
			try {
				byte[] buffer = new byte[unchecked((uint)size)];
				Marshal.Copy(pData, buffer, 0, size);
				return buffer;
			} finally {
				// Unmap the file.
				Win32.MemoryMappedFile.UnmapViewOfFile(pData);
			}
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~MemoryMappedFile() {
			// Only the handle is released on this path, and an exception thrown from InnerClose
			// would escape the finalizer.
			Dispose(false);
		}
		#region IDisposable
		/// <summary>
		/// Disposable な要素を解体する前に行う。
		/// </summary>
		/// <exception cref="MemoryMappedFileException" />
		public void Dispose() {
			// 使った資源の解放
			Dispose(true);

			// デストラクタを動かさない
			GC.SuppressFinalize(this);
		}
		/// <seealso cref="InnerClose()" />
		protected virtual void Dispose(bool disposing) {
			InnerClose();
		}
		#endregion
	}
}
