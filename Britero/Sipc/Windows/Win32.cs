/*
 * Declares Win32 calls for timers, ending the message loop, named file mappings and DDE. The
 * mapping calls work as a sequence: CreateFileMapping or OpenFileMapping gives a handle by name,
 * MapViewOfFile gives a pointer into that mapping, and UnmapViewOfFile and CloseHandle release the
 * view and the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Britero.Sipc.Windows {
	/// <summary>
	/// SIPC と DDE が使用する Win32 API の宣言です。
	/// </summary>
	internal class Win32 {
		private Win32() {
		}

		[DllImport("user32", SetLastError=true)]
		public static extern IntPtr SetTimer(IntPtr hWnd, IntPtr idEvent, int elapse, IntPtr timerProc);

		[DllImport("user32", SetLastError=true)]
		public static extern bool KillTimer(IntPtr hWnd, IntPtr idEvent);

		[DllImport("user32")]
		public static extern void PostQuitMessage(int exitCode);

		/// <summary>
		/// 名前付きの共有メモリ (ファイルマッピング) の API です。
		/// </summary>
		public class MemoryMappedFile {
			private MemoryMappedFile() {
			}

			public enum PageProtection : uint {
				ReadWrite = 0x04,
			}

			public enum FileMapRights : uint {
				Write = 0x0002,
				Read = 0x0004,
				ReadWrite = Read | Write,
			}

			public enum FileMapMode : uint {
				Write = 0x0002,
				Read = 0x0004,
			}

			/// <summary>
			/// The 64-bit mapping size is split into high and low 32-bit halves; a null name leaves
			/// the mapping unnamed.
			/// </summary>
			[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr attributes, uint protect,
				uint maximumSizeHigh, uint maximumSizeLow, string name);

			[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern IntPtr OpenFileMapping(uint desiredAccess, int inheritHandle, string name);

			/// <summary>
			/// A numberOfBytesToMap of 0 maps from the offset to the end of the mapping.
			/// </summary>
			[DllImport("kernel32", SetLastError=true)]
			public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint desiredAccess,
				uint fileOffsetHigh, uint fileOffsetLow, uint numberOfBytesToMap);

			[DllImport("kernel32", SetLastError=true)]
			public static extern bool UnmapViewOfFile(IntPtr baseAddress);
		}

		/// <summary>
		/// DDE のメッセージと API です。
		/// </summary>
		public class Dde {
			private Dde() {
			}

			public const int WM_DDE_INITIATE = 0x03E0;
			public const int WM_DDE_TERMINATE = 0x03E1;
			public const int WM_DDE_ACK = 0x03E4;
			public const int WM_DDE_EXECUTE = 0x03E8;

			/// <summary>
			/// These are bits of the WM_DDE_ACK status word: ACK marks a positive reply and BUSY
			/// marks a busy server.
			/// </summary>
			public static readonly UIntPtr DDEACK_ACK = (UIntPtr)0x8000;
			public static readonly UIntPtr DDEACK_BUSY = (UIntPtr)0x4000;

			/// <summary>
			/// Some DDE messages carry two values in lParam. Packing and unpacking go through these
			/// calls, and a packed lParam is released with FreeDDElParam once it is no longer
			/// needed.
			/// </summary>
			[DllImport("user32")]
			public static extern IntPtr PackDDElParam(int msg, UIntPtr low, IntPtr high);

			[DllImport("user32")]
			public static extern bool UnpackDDElParam(int msg, IntPtr lParam, out UIntPtr low, out UIntPtr high);

			[DllImport("user32")]
			public static extern bool FreeDDElParam(int msg, IntPtr lParam);
		}
	}
}
