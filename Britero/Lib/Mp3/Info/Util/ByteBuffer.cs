/*
 * Loads up to a given number of bytes from a FileStream's current position into an array. It then
 * serves reads and seeks over that array through one cursor, without touching the stream again.
 * With the flag set, Read drops each 0x00 byte that directly follows 0xFF.
 */
using System;
using System.IO;

namespace Britero.Lib.Mp3.Info.Util {
	/// <summary>
	/// バイト配列を使用した単純な PUSH-BACK-INPUT-STREAM です
	/// </summary>
	public class ByteBuffer {
		private byte[] m_Buf;
		/// <summary>
		/// Number of bytes actually read, which may be fewer than the array length.
		/// </summary>
		private int m_Length = 0;
		private int m_Position = 0;
		private bool m_UseMpegAsync;

		protected byte[] Buffer {
			get {
				return m_Buf;
			}
		}

		public byte[] GetBuffer() {
			return m_Buf;
		}

		public ByteBuffer(FileStream st, int length) : this(st, length, false) {
		}

		public ByteBuffer(FileStream st, int length, bool useMpegAsync) {
			if (length < 0) {
				throw EF.ArgumentException("length", length, "0 以上を指定して下さい。");
			}

			// The cap uses the total file length, but reading starts at the current position, so
			// m_Length can still come out smaller.
			if (length > st.Length) {
				length = (int)(st.Length);
			}
			this.m_Buf    = new byte[length];
			this.m_Length = st.Read(this.m_Buf, 0, length);
			this.m_UseMpegAsync = useMpegAsync;
		}

		public int Length {
			get {
				return this.m_Length;
			}
		}

		public int Position {
			get {
				return this.m_Position;
			}
		}

		/// <summary>
		/// The position is clamped at 0 below but not above; beyond m_Length, Read returns 0 and
		/// Eof is true.
		/// </summary>
		public int Seek(int position, SeekOrigin origin) {
			switch (origin) {
			case SeekOrigin.Begin:
				m_Position = position;
				if (m_Position < 0) {
					m_Position = 0;
				}
				break;
			case SeekOrigin.End:
				m_Position = m_Length + position;
				if (m_Position < 0) {
					m_Position = 0;
				}
				break;
			case SeekOrigin.Current:
				m_Position += position;
				if (m_Position < 0) {
					m_Position = 0;
				}
				break;
			}
			return m_Position;
		}

		/// <summary>
		/// Reads at most length bytes into buf from index, stopping early at the end of buf or of
		/// the data.
		/// </summary>
		public int Read(byte[] buf, int index, int length) {
			int r = 0;
			if (!m_UseMpegAsync) {
				while (m_Position < m_Length && index < buf.Length && r < length) {
					buf[index++] = m_Buf[m_Position++];
					r++;
				}
			}
			else {
				// prev resets on each call, so an FF/00 pair is only collapsed when one call
				// consumes both bytes.
				byte prev = 0x00;
				byte curr = 0x00;
				while (m_Position < m_Length && index < buf.Length && r < length) {
					curr = m_Buf[m_Position++];
					// FF 00 E0 yields FF E0; the dropped byte advances the position but is not
					// counted in r.
					if (curr != 0x00 || prev != 0xff) {
						buf[index++] = curr;
						r++;
					}
					prev = curr;
				}
			}
			return r;
		}

		public bool Eof {
			get {
				return this.m_Position >= this.m_Length;
			}
		}
	}
}
