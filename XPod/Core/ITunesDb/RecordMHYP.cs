/*
 * Reads and writes one playlist record of the iPod database. The parsing constructor takes
 * thirteen 32-bit header values from a byte buffer and passes the bytes after the header to
 * ReadChildren. Write emits the same layout, followed by each child record in order. The song
 * count is never stored; it is derived from the number of children each time it is needed. A
 * second constructor builds a fresh record whose defaults depend on whether it sits first in its
 * parent.
 */
using System;
using System.IO;
using Britero.Lib;

namespace XPod.Core.ITunesDb
{
	///<summary>サイズ付きのトラックリストレコード</summary>
	public sealed class RecordMHYP : RecordBodyHasSize
	{
		public override RecordType RecordType { get { return RecordType.MHYP; } }
		///<summary>ヘッダサイズ [Bytes]</summary>
		public override int HeaderSize { get { return 108; } } // Bytes
		///<summary>このレコードの説明を取得する。</summary>
		public override string RecordDescription { get { return "song item element"; } }


		/// <summary>
		/// These hold the header values in file order, all little-endian. m_Attribute is at byte
		/// 12, a count at 16 is not kept, and m_Unknown3 through m_Unknown13 sit at bytes 20, 24
		/// and so on up to 60.
		/// </summary>
		private int m_Attribute;
		private int m_Unknown3;
		private int m_Unknown4;
		private int m_Unknown5;
		private int m_Unknown6;
		private int m_Unknown7;
		private int m_Unknown8;
		private int m_Unknown9;
		private int m_Unknown10;
		private int m_Unknown11;
		private int m_Unknown12;
		private int m_Unknown13;

		///<summary>コンストラクタ</summary>
		public RecordMHYP(Record parent)
			: base(parent)
		{
			// IsFirstPlayList reads the parent's first child while this constructor runs. The
			// first-playlist defaults (1 and 1, otherwise 2 and 0) apply only if the parent
			// already holds this record at index 0 by then.
			if( this.IsFirstPlayList ) {
				this.m_Attribute = 1;
				this.m_Unknown3 = 1;
			}
			else {
				this.m_Attribute = 2;
				this.m_Unknown3 = 0;
			}
		}

		///<summary>コンストラクタ</summary>
		public RecordMHYP(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int feedSize;
			int size;
			// feedSize is the header length and size is the record's total length. The children
			// are read from offset + feedSize for size - feedSize bytes.
			GetHeader2(data, offset, out feedSize, out size);
			this.m_Attribute = Util.GetInt32(data, offset + 12);
			// The count at offset 16 is read only to step past it. Write puts NumberOfSongs in
			// that slot instead, so the saved value follows the current children.
			int unknown2 = Util.GetInt32(data, offset + 12 + 4);
			this.m_Unknown3 = Util.GetInt32(data, offset + 12 + 8);
			this.m_Unknown4 = Util.GetInt32(data, offset + 12 + 12);
			this.m_Unknown5 = Util.GetInt32(data, offset + 12 + 16);
			this.m_Unknown6 = Util.GetInt32(data, offset + 12 + 20);
			this.m_Unknown7 = Util.GetInt32(data, offset + 12 + 24);
			this.m_Unknown8 = Util.GetInt32(data, offset + 12 + 28);
			this.m_Unknown9 = Util.GetInt32(data, offset + 12 + 32);
			this.m_Unknown10 = Util.GetInt32(data, offset + 12 + 36);
			this.m_Unknown11 = Util.GetInt32(data, offset + 12 + 40);
			this.m_Unknown12 = Util.GetInt32(data, offset + 12 + 44);
			this.m_Unknown13 = Util.GetInt32(data, offset + 12 + 48);
			ReadChildren(data, offset + feedSize, size - feedSize);
			SetFeedBytes(size);
		}

		///<summary>保存する</summary>
		public override void Write(Stream st)
		{
			base.Write(st);
			Util.Write(st, this.m_Attribute);
			// NumberOfSongs uses integer division: (Children.Count - 1) / 2 for the first playlist
			// and (Children.Count - 2) / 2 otherwise. For example, 7 children in the first
			// playlist give 3, and 8 children in another playlist also give 3.
			Util.Write(st, this.NumberOfSongs);
			Util.Write(st, this.m_Unknown3);
			Util.Write(st, this.m_Unknown4);
			Util.Write(st, this.m_Unknown5);
			Util.Write(st, this.m_Unknown6);
			Util.Write(st, this.m_Unknown7);
			Util.Write(st, this.m_Unknown8);
			Util.Write(st, this.m_Unknown9);
			Util.Write(st, this.m_Unknown10);
			Util.Write(st, this.m_Unknown11);
			Util.Write(st, this.m_Unknown12);
			Util.Write(st, this.m_Unknown13);
			// The thirteen values written above cover bytes 12 to 63. HeaderSize - 64 = 44 zero
			// bytes then pad the header to 108 bytes before the children.
			Util.WriteZeros(st, HeaderSize - 64);
			foreach( Record rec in this.Children ) {
				rec.Write(st);
			}
		}

		///<summary>これが最初のプレイリストならば true</summary>
		public bool IsFirstPlayList { get { return this.Parent[0] == this; } }
		///<summary>属性</summary>
		public int Attribute { get { return this.m_Attribute; } set { this.m_Attribute = value; } }
		///<summary>楽曲数</summary>
		public int NumberOfSongs { get { return (this.Children.Count - (this.IsFirstPlayList ? 1 : 2))/2; } }
		public int Unknown3 { get { return this.m_Unknown3; } set { this.m_Unknown3 = value; } }
		public int Unknown4 { get { return this.m_Unknown4; } set { this.m_Unknown4 = value; } }
		public int Unknown5 { get { return this.m_Unknown5; } set { this.m_Unknown5 = value; } }
		public int Unknown6 { get { return this.m_Unknown6; } set { this.m_Unknown6 = value; } }
		public int Unknown7 { get { return this.m_Unknown7; } set { this.m_Unknown7 = value; } }
		public int Unknown8 { get { return this.m_Unknown8; } set { this.m_Unknown8 = value; } }
		public int Unknown9 { get { return this.m_Unknown9; } set { this.m_Unknown9 = value; } }
		public int Unknown10 { get { return this.m_Unknown10; } set { this.m_Unknown10 = value; } }
		public int Unknown11 { get { return this.m_Unknown11; } set { this.m_Unknown11 = value; } }
		public int Unknown12 { get { return this.m_Unknown12; } set { this.m_Unknown12 = value; } }
		public int Unknown13 { get { return this.m_Unknown13; } set { this.m_Unknown13 = value; } }

		///<summary>文字列化</summary>
		public override string ToString()
		{
			int count = this.NumberOfSongs;
			return base.ToString() + 
				string.Format(" : Attr:{0} Count:{1} {2}? {3}? {4}? {5}? {6}? {7}? {8}? {9}? {10}? {11}? {12}?", 
					this.m_Attribute, count,
					this.m_Unknown3, this.m_Unknown4, this.m_Unknown5, this.m_Unknown6, this.m_Unknown7,
					this.m_Unknown8, this.m_Unknown9, this.m_Unknown10, this.m_Unknown11, this.m_Unknown12, this.m_Unknown13
					);
		}

	}
}
