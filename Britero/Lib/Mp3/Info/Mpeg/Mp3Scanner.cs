/*
 * Reads the MPEG audio region of a file into memory, walks it frame by frame, and stores version,
 * layer, channel mode, frequency, frame count, duration, average bit rate and a CRC-32 of the read
 * bytes in the Mp3Info. ReadHeader decodes one four-byte header using the two static tables, and
 * IsHeader reuses it to test the spot where the next frame should start.
 */
using System;
using System.IO;

namespace Britero.Lib.Mp3.Info.Mpeg {
	/// <summary>
	/// ID3 タグに挟まれた MPEG オーディオフレームを走査するクラスです。
	/// </summary>
	public class Mp3Scanner {
		/// <summary>
		/// kbps 単位のビットレート表です。[MPEG1 か否か][レイヤ - 1][インデックス]
		/// </summary>
		private static readonly int[,,] BITRATES = {
			{
				{ 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
				{ 0,  8, 16, 24, 32, 40, 48,  56,  64,  80,  96, 112, 128, 144, 160 },
				{ 0,  8, 16, 24, 32, 40, 48,  56,  64,  80,  96, 112, 128, 144, 160 },
			},
			{
				{ 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
				{ 0, 32, 48, 56,  64,  80,  96, 112, 128, 160, 192, 224, 256, 320, 384 },
				{ 0, 32, 40, 48,  56,  64,  80,  96, 112, 128, 160, 192, 224, 256, 320 },
			},
		};

		/// <summary>
		/// MpegVersion (Mpeg1, Mpeg2, Mpeg25) 毎のサンプリング周波数です。
		/// </summary>
		private static readonly int[,] FREQUENCIES = {
			{ 44100, 48000, 32000 },
			{ 22050, 24000, 16000 },
			{ 11025, 12000,  8000 },
		};

		private static uint[] crcTable;

		private Mp3Scanner() {
		}

		/// <summary>
		/// MpegFramesFileOffset から FileSize - TailingDataSize までのフレームを走査し、
		/// MPEG の情報と CRC32 を mp3info に設定します。
		/// </summary>
		/// <exception cref="NotMp3FormatException">MPEG フレームが 1 つも無い場合</exception>
		internal static void Get(Mp3Info mp3info, FileStream fs, string filename) {
			int length = mp3info.GetMpegDataSize();
			// A negative data size gives an empty buffer, which finds no frames and ends in
			// NotMp3FormatException.
			byte[] buf = new byte[Math.Max(length, 0)];
			fs.Seek(mp3info.MpegFramesFileOffset, SeekOrigin.Begin);
			int read = 0;
			// Read may return fewer bytes than asked; a short file ends the loop early, leaving
			// read as the count of bytes present.
			while (read < buf.Length) {
				int n = fs.Read(buf, read, buf.Length - read);
				if (n <= 0) {
					break;
				}
				read += n;
			}

			int frames = 0, firstBitRate = 0, version = 0, layer = 0, channels = 0, frequency = 0;
			bool vbr = false;
			double seconds = 0, bits = 0;
			int pos = 0;
			bool synced = false;
			while (pos + 4 <= read) {
				int v, l, br, freq, ch, size, samples;
				// 同期が外れたら 1 バイトずつ探し、見つけたフレームは次のフレームか末尾に続くことを確かめます
				if (! ReadHeader(buf, pos, read, out v, out l, out br, out freq, out ch, out size, out samples)
					|| (! synced && pos + size != read && ! IsHeader(buf, pos + size, read))) {
					// Once synced, a frame that parses is accepted without looking ahead, so a
					// single bad header drops the scan back to the byte-by-byte search with its
					// look-ahead check.
					synced = false;
					pos++;
					continue;
				}
				synced = true;
				// The first accepted frame fixes the reported format; any later bit rate that
				// differs marks the file as VBR.
				if (frames == 0) {
					version = v; layer = l; channels = ch; frequency = freq; firstBitRate = br;
				}
				else if (br != firstBitRate) {
					vbr = true;
				}
				frames++;
				// Each frame adds its playing time, e.g. 1152 samples at 44100 Hz is about 0.0261
				// s, and the bits it carries, so bits over seconds is a time-weighted average.
				seconds += (double)samples / freq;
				bits += (double)br * 1000 * samples / freq;
				pos += size;
			}
			if (frames == 0) {
				throw new NotMp3FormatException("MPEG フレームが見つかりません: " + filename);
			}

			mp3info.MpegVersion = (MpegVersion)version;
			mp3info.MpegLayer = layer;
			mp3info.MpegChannels = (MpegChannels)channels;
			mp3info.MpegFrequency = frequency;
			mp3info.MpegFrameCount = frames;
			mp3info.MpegSeconds = seconds;
			mp3info.UsesVBR = vbr;
			// kbps 単位 (iTunesDB の曲レコードと同じ)、VBR なら平均です
			mp3info.MpegBitRate = (int)Math.Round(bits / seconds / 1000);
			mp3info.MpegDataCRC32 = Crc32(buf, read);
		}

		/// <summary>
		/// pos から始まる 4 バイトが有効なフレームヘッダで、フレームが範囲に収まれば true を返します。
		/// </summary>
		private static bool ReadHeader(byte[] buf, int pos, int end, out int version, out int layer,
			out int bitRate, out int frequency, out int channels, out int size, out int samples) {
			version = layer = bitRate = frequency = channels = size = samples = 0;
			// The first byte and the top three bits of the second form the frame sync.
			if (pos + 4 > end || buf[pos] != 0xFF || (buf[pos + 1] & 0xE0) != 0xE0) {
				return false;
			}
			int versionBits = (buf[pos + 1] >> 3) & 3;
			int layerBits = (buf[pos + 1] >> 1) & 3;
			int bitRateIndex = buf[pos + 2] >> 4;
			int frequencyIndex = (buf[pos + 2] >> 2) & 3;
			// Reserved version, layer and frequency codes are rejected, as are bit rate indexes 0
			// and 15; 15 would also fall outside the 15-entry table rows.
			if (versionBits == 1 || layerBits == 0 || bitRateIndex == 0 || bitRateIndex == 15 || frequencyIndex == 3) {
				return false;
			}
			version = versionBits == 3 ? (int)MpegVersion.Mpeg1 : versionBits == 2 ? (int)MpegVersion.Mpeg2 : (int)MpegVersion.Mpeg25;
			layer = 4 - layerBits;
			bool mpeg1 = version == (int)MpegVersion.Mpeg1;
			bitRate = BITRATES[mpeg1 ? 1 : 0, layer - 1, bitRateIndex];
			frequency = FREQUENCIES[version, frequencyIndex];
			channels = buf[pos + 3] >> 6;
			int padding = (buf[pos + 2] >> 1) & 1;
			if (layer == 1) {
				samples = 384;
				size = (12 * bitRate * 1000 / frequency + padding) * 4;
			}
			else {
				samples = (layer == 3 && ! mpeg1) ? 576 : 1152;
				// For MPEG-1 Layer III at 128 kbps and 44100 Hz: 1152 / 8 × 128000 / 44100 = 417
				// bytes after integer division, or 418 with padding.
				size = samples / 8 * bitRate * 1000 / frequency + padding;
			}
			return pos + size <= end;
		}

		private static bool IsHeader(byte[] buf, int pos, int end) {
			int v, l, br, freq, ch, size, samples;
			return ReadHeader(buf, pos, end, out v, out l, out br, out freq, out ch, out size, out samples);
		}

		private static long Crc32(byte[] buf, int length) {
			if (crcTable == null) {
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) {
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				crcTable = table;
			}
			uint crc = 0xFFFFFFFF;
			for (int i = 0; i < length; i++) {
				crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFF;
		}
	}
}
