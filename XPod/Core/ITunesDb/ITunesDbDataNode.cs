/*
 * Parses a binary database image into a tree of typed records and writes that tree back to a
 * stream. Reading starts at Record.Read, which checks a four-byte signature and then dispatches
 * each record by its type tag to a constructor. That constructor parses its own header and then
 * its children, either a stated count of them or as many as fill its stated total size. Each
 * record adds itself to its parent's Children when constructed, so tree order is creation order.
 * Writing walks the same tree: each class emits a shared prefix, its own fields, zero padding up
 * to HeaderSize, then its children in order, with sizes recomputed by GetTotalSize.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Collections;

namespace XPod.Core.ITunesDb
{
	/// <summary>
	/// Record の概要の説明です。
	/// </summary>
	public abstract class Record
		: IEnumerable
	{
		/// <summary>
		/// Holds a file name and a root record so the whole tree can be written as indented text to
		/// that file on a background thread.
		/// </summary>
		public class Dumper
		{
			Record root;
			string filename;

			public Dumper(string filename_, Record root_)
			{
				// Both arguments are checked here rather than in RealDump, so a null shows up as
				// an exception on the calling thread instead of inside the worker thread.
				if (filename_ == null)
				{
					throw new ArgumentNullException("filename_");
				}
				if (root_ == null)
				{
					throw new ArgumentNullException("root_");
				}
				filename = filename_;
				root = root_;
			}

			/// <summary>
			/// Because of the Conditional attribute, calls to Dump are compiled away unless DEBUG
			/// is defined, while RealDump stays callable in every build. The caller returns at once
			/// and a new thread writes the file.
			/// </summary>
			[System.Diagnostics.Conditional("DEBUG")]
			public void Dump()
			{
				System.Threading.Thread t = new System.Threading.Thread(
					new System.Threading.ThreadStart(RealDump));
				t.Start();
			}
			
			public void RealDump()
			{
				// Locking on the Dumper type object serializes dumps from all Dumper instances, so
				// two dumps in this process do not write at the same time.
				lock (typeof(Dumper))
				{
					TextWriter wr = null;
					try
					{
						// FileMode.Create replaces any existing file, and FileShare.Read lets
						// other readers open it while it is being written; text uses the system
						// default encoding.
						wr = new StreamWriter(
							new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read),
							Encoding.Default);
						root.Dump(wr);
					}
					finally
					{
						// The writer is closed even when Dump throws, and closing it also closes
						// the underlying FileStream.
						if (wr != null)
						{
							wr.Close();
						}
					}
				}
			}
		}

		#region プロパティ

		/// <summary>
		/// Each concrete record returns its fixed type tag; Write emits its bytes first and Read
		/// dispatches on it.
		/// </summary>
		public abstract RecordType RecordType
		{
			get;
		}

		/// <summary>
		/// Fixed byte length of this record's own header, children excluded; subclasses pad to it
		/// with zeros when writing, and the base GetTotalSize sums it over the subtree.
		/// </summary>
		public abstract int HeaderSize
		{
			get;
		}

		public abstract string RecordDescription	// user friendly description
		{
			get;
		}

		/// <summary>
		/// The sibling collection this record belongs to, not the parent record itself; null for a
		/// root.
		/// </summary>
		public Records Parent
		{
			get { return m_Parent; }
		}

		public Records Children
		{
			get { return m_Children; }
		}

		/// <summary>
		/// Bytes this record took up in the parsed image, used by the parent to step to the next
		/// sibling. It stays -1 for records built in memory, and ReadChildren rejects a child whose
		/// value is zero or negative.
		/// </summary>
		public int FeedBytes
		{
			get { return m_FeedBytes; }
		}

		protected void SetFeedBytes(int bytes)
		{
			m_FeedBytes = bytes;
		}

		#endregion

		#region コンストラクタ、ファイナライザ

		private int m_FeedBytes = -1;
		private Records m_Parent;
		private Records m_Children;

		/// <summary>
		/// The record joins its parent's Children before any subclass constructor body runs, so a
		/// read constructor is already in the tree while it parses, and its position is its
		/// creation order. The child collection is created afterwards; a null parent makes a root.
		/// </summary>
		protected Record(Record parent)
		{
			if (parent == null)
			{
				m_Parent = null;
			}
			else
			{
				m_Parent = parent.Children;
				m_Parent.Add(this);
			}
			
			m_Children = new Records(this);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// Recursively sums HeaderSize over this record and all descendants; a list record with
		/// header 92 holding two childless 156-byte records gives 92 + 156 + 156 = 404. RecordMHOD
		/// overrides this with its own variable-length size.
		/// </summary>
		public virtual int GetTotalSize()
		{
			int size = this.HeaderSize;
			foreach (Record rec in Children)
			{
				size += rec.GetTotalSize();
			}
			return size;
		}

		/// <summary>
		/// Indexes into Children, so record[0] is the first child; enumeration likewise walks the
		/// children, not the record itself.
		/// </summary>
		public Record this[int index]
		{
			get { return Children[index]; }
		}
		
		public IEnumerator GetEnumerator()
		{
			return Children.GetEnumerator();
		}

		/// <summary>
		/// Reads the header length stored at offset 4; zero or a negative value is rejected because
		/// callers add it to the offset to find where children start.
		/// </summary>
		protected static void GetHeader1(byte[] data, int offset,
			out int headerSize)
		{
			headerSize = Util.GetInt32(data, offset + 4);
			if (headerSize <= 0)
			{
				throw new XTunesDBFormatException(
					string.Format(
					"ヘッダサイズが不正です。"));
			}
		}

		/// <summary>
		/// The whole file is read into one byte array and parsed from memory; the stream is closed
		/// whether or not parsing succeeds.
		/// </summary>
		public static RecordMHBD Read(string filename)
		{
			if (filename == null)
			{
				throw new ArgumentNullException("filename");
			}

			Stream st = null;
			try
			{
				st = new FileStream(
					filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				int totalSize = (int)st.Length;
				byte[] data = new byte[(int)totalSize];
				st.Read(data, 0, totalSize);
				RecordMHBD mhbd = Read(data);
				return mhbd;
			}
			finally
			{
				if (st != null)
				{
					st.Close();
				}
			}
		}

		/// <summary>
		/// Signature that must open the image, compared byte by byte against the start of the data
		/// before any parsing.
		/// </summary>
		static readonly byte[] ITUNES_DB_MAGIC = new byte[] { 0x6d, 0x68, 0x62, 0x64 };

		public static RecordMHBD Read(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// At least 12 bytes are required because every record prefix holds the type tag, the
			// header size at offset 4 and a count or total size at offset 8.
			if (data.Length < 12)
			{
				throw new XTunesDBFormatException(
					string.Format(
					"ITunesDB の長さが 12 未満なので、読み込めません。"));
			}
			for (int i = 0; i < ITUNES_DB_MAGIC.Length; i++)
			{
				if (data[i] != ITUNES_DB_MAGIC[i])
				{
					throw new XTunesDBFormatException(
						string.Format(
						"ITunesDB ではありません。"));
				}
			}
			// The root is parsed with no parent at offset 0; the cast throws InvalidCastException
			// if the tag dispatches to a record other than RecordMHBD.
			Record root = Read(null, data, 0);
			return (RecordMHBD)root;
		}

		/// <summary>
		/// Reads the type tag at offset, maps it to a RecordType and lets that type build the
		/// matching record. The new record attaches itself to parent through the Record
		/// constructor; callers use the returned value for its FeedBytes.
		/// </summary>
		protected static Record Read(Record parent, byte[] data, int offset)
		{
			string type = Util.GetRecordType(data, offset);
			RecordType rt = RecordType.FromName(type);
			Record body = rt.CreateRecordBody(parent, data, offset);
			return body;
		}

		/// <summary>
		/// Writes the type tag followed by HeaderSize; subclasses call this first and then append a
		/// count or total size, giving a 12-byte prefix that their padding arithmetic starts from.
		/// </summary>
		public virtual void Write(Stream st)
		{
			byte[] typeAsBytes = RecordType.GetBytes();
			Util.Write(st, typeAsBytes);
			Util.Write(st, HeaderSize);
		}
		
		public void Dump(TextWriter wr)
		{
			Dump(wr, 0);
		}
		
		public void Dump(TextWriter wr, int indent)
		{
			Dump(wr, indent, -1);
		}
		
		/// <summary>
		/// Writes indent*2 spaces, an optional item number formatted with group separators (1234
		/// prints as "1,234: " in a culture using commas), the record's ToString, then hands
		/// Children one level deeper. A negative number suppresses the prefix.
		/// </summary>
		public void Dump(TextWriter wr, int indent, int number)
		{
			wr.Write("".PadRight(indent*2, ' '));
			if (number >= 0)
			{
				wr.Write("{0:#,##0}: ", number);
			}
			wr.WriteLine(ToString());
			Children.Dump(wr, indent + 1);
		}

		#endregion
	}

	/// <summary>
	/// RecordBodyHasCount record の概要の説明です。
	/// </summary>
	public abstract class RecordBodyHasCount
		: Record
	{
		/// <summary>
		/// Current child count, which Write emits as the third prefix field; it reflects Children
		/// at write time, not the value that was read.
		/// </summary>
		public int Count
		{
			get { return Children.Count; }
		}

		protected RecordBodyHasCount(Record parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Reads the header size and the child count at offset 8; unlike the size-based variant,
		/// the count is not clamped.
		/// </summary>
		protected static void GetHeader2(byte[] data, int offset,
			out int headerSize, out int childrenCount)
		{
			Record.GetHeader1(data, offset, out headerSize);
			childrenCount = Util.GetInt32(data, offset + 8);
		}
		
		/// <summary>
		/// Parses exactly childrenCount records laid end to end from offset, advancing by each
		/// child's FeedBytes; with children of 100 and 200 bytes, the second starts at offset +
		/// 100. A count of zero or less reads nothing.
		/// </summary>
		protected void ReadChildren(byte[] data, int offset, int childrenCount)
		{
			int myOffset = offset;
			for (int i = 0; i < childrenCount; i++)
			{
				Record child = Record.Read(this, data, myOffset);
				if (child.FeedBytes <= 0)
				{
					throw new XTunesDBFormatException(
						string.Format(
						"レコードサイズが不正です。"));
				}
				myOffset += child.FeedBytes;
			}
		}

		public override string ToString()
		{
			return string.Format(
				"{0}: {1} children:{2}",
				this.RecordType,
				this.RecordDescription,
				this.Count);
		}
		
		/// <summary>
		/// Appends Count after the type and header size, completing the 12-byte prefix.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);
			Util.Write(st, Count);
		}
	}

	/// <summary>
	/// RecordBodyHasSize record の概要の説明です。
	/// </summary>
	public abstract class RecordBodyHasSize
		: Record
	{
		protected RecordBodyHasSize(Record parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Reads the header size and the total size at offset 8, which covers header and children.
		/// A total smaller than the header is raised to the header size, so total minus header is
		/// never negative and the child region is then empty.
		/// </summary>
		protected static void GetHeader2(byte[] data, int offset,
			out int headerSize, out int totalSize)
		{
			Record.GetHeader1(data, offset, out headerSize);
			totalSize = Util.GetInt32(data, offset + 8);
			if (totalSize < headerSize)
			{
				totalSize = headerSize;
			}
		}

		/// <summary>
		/// totalSize here is the byte length of the child region. Children are parsed only when
		/// Util.IsRecord accepts the bytes at offset; otherwise nothing is read. The loop runs
		/// until consumed bytes reach totalSize, so a 896-byte region holding children of 600 and
		/// 296 bytes yields two children.
		/// </summary>
		protected void ReadChildren(byte[] data, int offset, int totalSize)
		{
			int mySize = 0;
			if (Util.IsRecord(data, offset))
			{
				while (mySize < totalSize)
				{
					Record child = Record.Read(this, data, offset + mySize);
					if (child.FeedBytes <= 0)
					{
						throw new XTunesDBFormatException(
							string.Format(
							"レコードサイズが不正です。"));
					}
					mySize += child.FeedBytes;
				}
			}
		}

		public override string ToString()
		{
			return string.Format(
				"{0}: {1}",
				this.RecordType,
				this.RecordDescription);
		}
		
		/// <summary>
		/// Writes GetTotalSize as the third prefix field, recomputed from the current tree rather
		/// than taken from the data that was read, so edits to the subtree are reflected.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);
			Util.Write(st, GetTotalSize());
		}
	}

	/// <summary>
	/// RecordMHBD record の概要の説明です。
	/// </summary>
	public sealed class RecordMHBD
		: RecordBodyHasSize
	{
		#region プロパティ

		public override RecordType RecordType
		{
			get { return RecordType.MHBD; }
		}
		
		public override int HeaderSize
		{
			get { return 104; }
		}

		public override string RecordDescription
		{
			get { return "main db element"; }
		}

		#endregion

		#region コンストラクタ、ファイナライザ

		/// <summary>
		/// Creates an empty root with no parent; the three fields get fixed starting values that
		/// Write emits after the prefix.
		/// </summary>
		public RecordMHBD()
			: base(null)
		{
			m_Unknown1 = 1;
			m_Unknown2 = 1;
			m_Unknown3 = 2;
		}

		/// <summary>
		/// Three integers follow the 12-byte prefix. Children start at the header size stated in
		/// the data, while Write always pads to the fixed HeaderSize, so a file with another header
		/// length is rewritten with this one. FeedBytes is set last, after the children are parsed.
		/// </summary>
		public RecordMHBD(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int headerSize, totalSize;
			GetHeader2(data, offset, out headerSize, out totalSize);
			m_Unknown1 = Util.GetInt32(data, offset + 12 + 0);
			m_Unknown2 = Util.GetInt32(data, offset + 12 + 4);
			m_Unknown3 = Util.GetInt32(data, offset + 12 + 8);
			ReadChildren(data, offset + headerSize, totalSize - headerSize);
			SetFeedBytes(totalSize);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// 12 prefix bytes plus three integers make 24, so HeaderSize - 24 = 80 zero bytes complete
		/// the 104-byte header before the children.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);
			Util.Write(st, this.Unknown1);
			Util.Write(st, this.Unknown2);
			Util.Write(st, this.Unknown3);
			Util.WriteZeros(st, HeaderSize - 24);
			foreach (Record child in Children)
			{
				child.Write(st);
			}
		}

		#endregion

		#region プロパティ

		private int m_Unknown1;
		private int m_Unknown2;
		private int m_Unknown3;

		public int Unknown1
		{
			get	{ return m_Unknown1; }
		}

		public int Unknown2
		{
			get	{ return m_Unknown2; }
		}

		public int Unknown3
		{
			get	{ return m_Unknown3; }
		}

		#endregion

		public override string ToString()
		{
			return base.ToString() + string.Format(
				" : {0}? {1}? {2}?", this.Unknown1, this.Unknown2, this.Unknown3);
		}
	}

	/// <summary>
	/// RecordMHIP record の概要の説明です。
	/// </summary>
	public sealed class RecordMHIP
		: RecordBodyHasSize
	{
		#region プロパティ

		public override RecordType RecordType
		{
			get { return RecordType.MHIP; }
		}
		
		public override int HeaderSize
		{
			get { return 76; }
		}

		public override string RecordDescription
		{
			get { return "playlist item element"; }
		}

		#endregion

		#region コンストラクタ、ファイナライザ

		/// <summary>
		/// Builds an item that refers to songIndex; Unknown1 starts at 1 and every other field at
		/// 0.
		/// </summary>
		public RecordMHIP(Record parent, int songIndex)
			: base(parent)
		{
			m_Unknown1 = 1;
			m_Unknown2 = 0;
			m_Unknown3 = 0;
			m_SongIndex = songIndex;
			m_Unknown5 = 0;
			m_Unknown6 = 0;
			m_Unknown7 = 0;
			m_Unknown8 = 0;
			m_Unknown9 = 0;
			m_Unknown10 = 0;
			m_Unknown11 = 0;
			m_Unknown12 = 0;
			m_Unknown13 = 0;
		}

		/// <summary>
		/// Reads 13 consecutive integers starting at offset 12, with SongIndex the fourth, at
		/// offset 24.
		/// </summary>
		public RecordMHIP(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int headerSize, totalSize;
			GetHeader2(data, offset, out headerSize, out totalSize);
			m_Unknown1 = Util.GetInt32(data, offset + 12+ 0);
			m_Unknown2 = Util.GetInt32(data, offset + 12+ 4);
			m_Unknown3 = Util.GetInt32(data, offset + 12+ 8);
			m_SongIndex = Util.GetInt32(data, offset + 12+ 12);
			m_Unknown5 = Util.GetInt32(data, offset + 12+ 16);
			m_Unknown6 = Util.GetInt32(data, offset + 12+ 20);
			m_Unknown7 = Util.GetInt32(data, offset + 12+ 24);
			m_Unknown8 = Util.GetInt32(data, offset + 12+ 28);
			m_Unknown9 = Util.GetInt32(data, offset + 12+ 32);
			m_Unknown10 = Util.GetInt32(data, offset + 12+ 36);
			m_Unknown11 = Util.GetInt32(data, offset + 12+ 40);
			m_Unknown12 = Util.GetInt32(data, offset + 12+ 44);
			m_Unknown13 = Util.GetInt32(data, offset + 12+ 48);
			ReadChildren(data, offset + headerSize, totalSize - headerSize);
			SetFeedBytes(totalSize);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// The 12-byte prefix and 13 integers make 64 bytes, so HeaderSize - 64 = 12 zero bytes pad
		/// to the 76-byte header.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);

			Util.Write(st, m_Unknown1);
			Util.Write(st, m_Unknown2);
			Util.Write(st, m_Unknown3);
			Util.Write(st, m_SongIndex);
			Util.Write(st, m_Unknown5);
			Util.Write(st, m_Unknown6);
			Util.Write(st, m_Unknown7);
			Util.Write(st, m_Unknown8);
			Util.Write(st, m_Unknown9);
			Util.Write(st, m_Unknown10);
			Util.Write(st, m_Unknown11);
			Util.Write(st, m_Unknown12);
			Util.Write(st, m_Unknown13);
			Util.WriteZeros(st, HeaderSize - 64);

			foreach (Record child in Children)
			{
				child.Write(st);
			}
		}

		#endregion

		#region プロパティ

		private int m_Unknown1;
		private int m_Unknown2;
		private int m_Unknown3;
		private int m_SongIndex;
		private int m_Unknown5;
		private int m_Unknown6;
		private int m_Unknown7;
		private int m_Unknown8;
		private int m_Unknown9;
		private int m_Unknown10;
		private int m_Unknown11;
		private int m_Unknown12;
		private int m_Unknown13;

		public int Unknown1
		{
			get	{ return m_Unknown1; }
			set { m_Unknown1 = value; }
		}

		public int Unknown2
		{
			get	{ return m_Unknown2; }
			set { m_Unknown2 = value; }
		}

		public int Unknown3
		{
			get	{ return m_Unknown3; }
			set { m_Unknown3 = value; }
		}

		public int SongIndex
		{
			get	{ return m_SongIndex; }
			set { m_SongIndex = value; }
		}

		public int Unknown5
		{
			get	{ return m_Unknown5; }
			set { m_Unknown5 = value; }
		}

		public int Unknown6
		{
			get	{ return m_Unknown6; }
			set { m_Unknown6 = value; }
		}

		public int Unknown7
		{
			get	{ return m_Unknown7; }
			set { m_Unknown7 = value; }
		}

		public int Unknown8
		{
			get	{ return m_Unknown8; }
			set { m_Unknown8 = value; }
		}

		public int Unknown9
		{
			get	{ return m_Unknown9; }
			set { m_Unknown9 = value; }
		}

		public int Unknown10
		{
			get	{ return m_Unknown10; }
			set { m_Unknown10 = value; }
		}

		public int Unknown11
		{
			get	{ return m_Unknown11; }
			set { m_Unknown11 = value; }
		}

		public int Unknown12
		{
			get	{ return m_Unknown12; }
			set { m_Unknown12 = value; }
		}

		public int Unknown13
		{
			get	{ return m_Unknown13; }
			set { m_Unknown13 = value; }
		}

		#endregion

		/// <summary>
		/// Each unnamed field is printed followed by a question mark.
		/// </summary>
		public override string ToString()
		{
			return base.ToString() + string.Format(
				" : {0}? {1}? {2}? SongIndex:{3} {4}? {5}? {6}? {7}? {8}? {9}? {10}? {11}? {12}?",
				m_Unknown1,
				m_Unknown2,
				m_Unknown3,
				m_SongIndex,
				m_Unknown5,
				m_Unknown6,
				m_Unknown7,
				m_Unknown8,
				m_Unknown9,
				m_Unknown10,
				m_Unknown11,
				m_Unknown12,
				m_Unknown13);
		}
	}

	/// <summary>
	/// RecordMHIT record の概要の説明です。
	/// </summary>
	public sealed class RecordMHIT
		: RecordBodyHasSize
	{
		#region プロパティ

		public override RecordType RecordType
		{
			get { return RecordType.MHIT; }
		}

		public override int HeaderSize
		{
			get { return 156; }
		}
		
		public override string RecordDescription
		{
			get { return "song item element"; }
		}

		/// <summary>
		/// RecordBodyHasSize has no count, so this property supplies one; Write puts it in the
		/// integer slot at offset 12, which the read constructor skips.
		/// </summary>
		public int Count
		{
			get { return Children.Count; }
		}

		#endregion

		#region コンストラクタ、ファイナライザ

		/// <summary>
		/// Fields not set here, including Index, FileSize and the raw date, start at 0; FileDate
		/// can be set afterwards through its conversion.
		/// </summary>
		public RecordMHIT(Record parent)
			: base(parent)
		{
			Unknown3 = 1;
			Unknown4 = 0;
			FileType = 0;
			Unknown10 = 0;
			Unknown13 = 0;
		}

		/// <summary>
		/// The integer at offset 12 is the child count, which Write recomputes from Children, so
		/// parsing starts at offset 16 with Index.
		/// </summary>
		public RecordMHIT(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int headerSize, totalSize;
			GetHeader2(data, offset, out headerSize, out totalSize);
			m_Index = Util.GetInt32(data, offset + 12 + 4);
			m_Unknown3 = Util.GetInt32(data, offset + 12 + 8);
			m_Unknown4 = Util.GetInt32(data, offset + 12 + 12);
			m_Type = Util.GetInt32(data, offset + 12 + 16);
			m_FileDateInAppleFormat = Util.GetInt32(data, offset + 12 + 20);
			m_FileSize = Util.GetInt32(data, offset + 12 + 24);
			m_DurationInMilliSeconds = Util.GetInt32(data, offset + 12 + 28);
			m_OrderInAlbum = Util.GetInt32(data, offset + 12 + 32);
			m_Unknown10 = Util.GetInt32(data, offset + 12 + 36);
			m_MusicYear = Util.GetInt32(data, offset + 12 + 40);
			m_BitRate = Util.GetInt32(data, offset + 12 + 44);
			m_Unknown13 = Util.GetInt32(data, offset + 12 + 48);
			ReadChildren(data, offset + headerSize, totalSize - headerSize);
			SetFeedBytes(totalSize);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// The prefix, Count and twelve fields make 64 bytes, so HeaderSize - 64 = 92 zero bytes
		/// pad to the 156-byte header.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);

			Util.Write(st, Count);
			Util.Write(st, m_Index);
			Util.Write(st, m_Unknown3);
			Util.Write(st, m_Unknown4);
			Util.Write(st, m_Type);
			Util.Write(st, m_FileDateInAppleFormat);
			Util.Write(st, m_FileSize);
			Util.Write(st, m_DurationInMilliSeconds);
			Util.Write(st, m_OrderInAlbum);
			Util.Write(st, m_Unknown10);
			Util.Write(st, m_MusicYear);
			Util.Write(st, m_BitRate);
			Util.Write(st, m_Unknown13);
			Util.WriteZeros(st, HeaderSize - 64);

			foreach (Record child in Children)
			{
				child.Write(st);
			}
		}

		#endregion

		#region プロパティ

		private int m_Index;
		private int m_Unknown3;
		private int m_Unknown4;
		private int m_Type;
		private int m_FileDateInAppleFormat;
		private int m_FileSize;
		private int m_DurationInMilliSeconds;
		private int m_OrderInAlbum;
		private int m_Unknown10;
		private int m_MusicYear;
		private int m_BitRate;
		private int m_Unknown13;
					
		public int Index
		{
			get	{ return m_Index; }
			set { m_Index = value; }
		}

		public int Unknown3
		{
			get	{ return m_Unknown3; }
			set { m_Unknown3 = value; }
		}

		public int Unknown4
		{
			get	{ return m_Unknown4; }
			set { m_Unknown4 = value; }
		}

		public int FileType
		{
			get	{ return m_Type; }
			set { m_Type = value; }
		}

		public int FileDateInAppleFormat
		{
			get	{ return m_FileDateInAppleFormat; }
		}

		public int FileSize
		{
			get	{ return m_FileSize; }
			set { m_FileSize = value; }
		}

		public int DurationInMilliSeconds
		{
			get	{ return m_DurationInMilliSeconds; }
			set { m_DurationInMilliSeconds = value; }
		}

		public int OrderInAlbum
		{
			get	{ return m_OrderInAlbum; }
			set { m_OrderInAlbum = value; }
		}

		public int Unknown10
		{
			get	{ return m_Unknown10; }
			set { m_Unknown10 = value; }
		}

		public int MusicYear
		{
			get	{ return m_MusicYear; }
			set { m_MusicYear = value; }
		}

		public int BitRate
		{
			get	{ return m_BitRate; }
			set { m_BitRate = value; }
		}

		public int Unknown13
		{
			get	{ return m_Unknown13; }
			set { m_Unknown13 = value; }
		}

		/// <summary>
		/// Converts to and from the stored integer through Util's Apple date helpers; only the raw
		/// integer is kept and written.
		/// </summary>
		public DateTime FileDate
		{
			get { return Util.FromAppleDate(m_FileDateInAppleFormat); }
			set { m_FileDateInAppleFormat = Util.ToAppleDate(value); }
		}

		#endregion

		/// <summary>
		/// Duration is printed in seconds, e.g. 215000 milliseconds as 215.
		/// </summary>
		public override string ToString()
		{
			return base.ToString() + string.Format(
				" :  Count:{0} Index:{1} ?:{2} ?:{3} Type:{4} Date:{5:yyyy/MM/dd HH:mm:ss} Size:{6} Dur:{7} Order:{8} {9}? Year:{10} {11}? {12}?",
				this.Count,
				this.Index,
				this.Unknown3,
				this.Unknown4,
				this.FileType,
				this.FileDate,
				this.FileSize,
				this.DurationInMilliSeconds / 1000.0,
				this.OrderInAlbum,
				this.Unknown10,
				this.MusicYear,
				this.BitRate,
				this.Unknown13
				);
		}
	}

	/// <summary>
	/// RecordMHLP record の概要の説明です。
	/// </summary>
	public sealed class RecordMHLP
		: RecordBodyHasCount
	{
		#region プロパティ

		public override RecordType RecordType
		{
			get { return RecordType.MHLP; }
		}

		public override int HeaderSize
		{
			get { return 92; }
		}

		public override string RecordDescription
		{
			get { return "playlist element"; }
		}

		#endregion

		#region コンストラクタ、ファイナライザ

		public RecordMHLP(Record parent)
			: base(parent)
		{
		}

		/// <summary>
		/// The header stores a count rather than a total size, so FeedBytes is derived: the stated
		/// header size plus each child's FeedBytes, e.g. 92 + 300 + 200 = 592 for two children.
		/// </summary>
		public RecordMHLP(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int headerSize, childrenCount;
			GetHeader2(data, offset, out headerSize, out childrenCount);
			ReadChildren(data, offset + headerSize, childrenCount);
			int totalSize = headerSize;
			foreach (Record rec in Children)
			{
				totalSize += rec.FeedBytes;
			}
			SetFeedBytes(totalSize);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// The prefix is 12 bytes here (type, header size, count), so HeaderSize - 12 = 80 zeros
		/// complete the header; header bytes past the count in the source data are not carried
		/// over.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);
			Util.WriteZeros(st, this.HeaderSize - 12);
			foreach (Record child in Children)
			{
				child.Write(st);
			}
		}

		#endregion
	}

	/// <summary>
	/// RecordMHLT record の概要の説明です。
	/// </summary>
	public sealed class RecordMHLT
		: RecordBodyHasCount
	{
		#region プロパティ

		public override RecordType RecordType
		{
			get { return RecordType.MHLT; }
		}
		
		public override int HeaderSize
		{
			get { return 92; }
		}

		public override string RecordDescription
		{
			get { return "list element"; }
		}

		#endregion

		#region コンストラクタ、ファイナライザ
		
		public RecordMHLT(Record parent)
			: base(parent)
		{
		}

		/// <summary>
		/// As in RecordMHLP, FeedBytes is the stated header size plus the sum of the children's
		/// FeedBytes, since this record holds a count instead of a total size.
		/// </summary>
		public RecordMHLT(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int headerSize, childrenCount;
			GetHeader2(data, offset, out headerSize, out childrenCount);
			ReadChildren(data, offset + headerSize, childrenCount);
			int totalSize = headerSize;
			foreach (Record rec in Children)
			{
				totalSize += rec.FeedBytes;
			}
			SetFeedBytes(totalSize);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// Writes the 12-byte prefix, 80 zero bytes to reach 92, then each child in order.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);
			Util.WriteZeros(st, this.HeaderSize - 12);
			foreach (Record child in Children)
			{
				child.Write(st);
			}
		}

		#endregion
	}

	#region RecordMHOD

	/// <summary>
	/// RecordMHOD record の概要の説明です。
	/// </summary>
	public sealed class RecordMHOD
		: RecordBodyHasSize
	{
		#region プロパティ

		public override RecordType RecordType
		{
			get { return RecordType.MHOD; }
		}

		public override int HeaderSize
		{
			get { return 24; }
		}
		
		public override string RecordDescription
		{
			get { return "attribute element"; }
		}
		
		#endregion

		#region コンストラクタ、ファイナライザ

		/// <summary>
		/// Setting DataString through its property also computes StringSize, which GetTotalSize
		/// relies on for string attributes.
		/// </summary>
		public RecordMHOD(Record parent, AttributeType type, string dataString)
			: base(parent)
		{
			if (dataString == null)
			{
				throw new ArgumentNullException("dataString");
			}
			DataString = dataString;
			Type = type;
			Unknown2 = 0;
			Unknown2 = 0;
			Unknown2 = 0;
		}

		/// <summary>
		/// An Unknown100 record with an empty string; its written size then depends on whether it
		/// is the first entry among its siblings.
		/// </summary>
		public RecordMHOD(Record parent)
			: base(parent)
		{
			DataString = "";
			Type = AttributeType.Unknown100;
			Unknown2 = 0;
			Unknown2 = 0;
			Unknown2 = 0;
		}

		/// <summary>
		/// Reads Type and three integers after the prefix, then a string length at offset 28. For
		/// any type other than Unknown100 the string bytes start at offset 40 and are decoded with
		/// Util.ENCODING_DATA; assigning through DataString keeps StringSize in step.
		/// </summary>
		public RecordMHOD(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int headerSize, totalSize;
			GetHeader2(data, offset, out headerSize, out totalSize);
			m_Type = (AttributeType)Util.GetInt32(data, offset + 12 + 0);
			m_Unknown2 = Util.GetInt32(data, offset + 12 + 4);
			m_Unknown3 = Util.GetInt32(data, offset + 12 + 8);
			m_Unknown4 = Util.GetInt32(data, offset + 12 + 12);
			int strLength = Util.GetInt32(data, offset + 12 + 16);
			if (m_Type == AttributeType.Unknown100)
			{
				DataString = "";
			}
			else
			{
				DataString = Util.ENCODING_DATA.GetString(data, offset + 40, strLength);
			}
			ReadChildren(data, offset + headerSize, totalSize - headerSize);
			SetFeedBytes(totalSize);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// Fixed total sizes for Unknown100 records: 0x2c = 44 bytes normally, 0x288 = 648 bytes
		/// when the record is the first entry of its sibling collection.
		/// </summary>
		private const int ATTRIBUTE_100_NORMAL_TOTAL_SIZE = 0x2c;
		private const int ATTRIBUTE_100_SPECIAL_TOTAL_SIZE = 0x288;

		private static readonly byte[] SPECIAL_MAGIC_LIST;
		/// <summary>
		/// Builds SPECIAL_MAGIC_LIST from the text below. Splitting on whitespace leaves empty
		/// strings at both ends, which are skipped, and each remaining token is parsed as one
		/// hexadecimal byte, 100 bytes in all.
		/// </summary>
		static RecordMHOD()
		{
			string magicString = @"
00 00 00 00
00 00 00 00
00 00 00 00
00 00 00 00
00 00 01 00
01 00 00 00
05 00 00 00
00 00 00 00
02 00 64 00
00 00 00 00
00 00 00 00
00 00 00 00
03 00 64 00
00 00 00 00
00 00 00 00
00 00 00 00
04 00 64 00
00 00 00 00
00 00 00 00
00 00 00 00
08 00 64 00
00 00 00 00
00 00 00 00
00 00 00 00
0d 00 64 00
";
			System.Text.RegularExpressions.Regex re =
				new System.Text.RegularExpressions.Regex(@"\s+",
				System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			ArrayList list = new ArrayList();
			foreach (string s in re.Split(magicString))
			{
				if (s.Length > 0)
				{
					byte b = byte.Parse(s,
						NumberStyles.AllowHexSpecifier |
						NumberStyles.AllowLeadingWhite |
						NumberStyles.AllowTrailingWhite);
					list.Add(b);
				}
			}
			SPECIAL_MAGIC_LIST = (byte[])list.ToArray(typeof(byte));
		}

		/// <summary>
		/// attributetype 100 の magic data の感じで出力する。
		/// </summary>
		public override void Write(Stream st)
		{
			// After the prefix (type, header size, GetTotalSize) come Type, Unknown2 and Unknown3,
			// filling the 24-byte header. What follows depends on type and position and must add
			// up to GetTotalSize, since that value has already been written as the total size.
			base.Write(st);
			
			Util.Write(st, (int)Type);
			Util.Write(st, this.Unknown2);
			Util.Write(st, this.Unknown3);
			// String case: a constant 1 in the slot the reader stores as Unknown4, the byte
			// length, two zero integers, then the bytes, giving 40 + length in total, e.g. 50 for
			// a 10-byte string.
			if (Type != AttributeType.Unknown100)
			{
				Util.Write(st, 1);
				byte[] stringAsBytes = Util.ENCODING_DATA.GetBytes(DataString);
				Util.Write(st, stringAsBytes.Length);
				Util.Write(st, 0);
				Util.Write(st, 0);
				Util.Write(st, stringAsBytes);
			}
			else if (IsFirstMhodInMhyp)
			{
				// First Unknown100 entry: 24 header bytes plus the 100-byte table make 124, then
				// 648 - 124 = 524 zeros.
				Util.Write(st, SPECIAL_MAGIC_LIST);
				Util.WriteZeros(st, this.GetTotalSize() -
					(this.HeaderSize + SPECIAL_MAGIC_LIST.Length));
			}
			else
			{
				// Other Unknown100 entries: Unknown4 takes the header to 28 bytes, then 44 - 28 =
				// 16 zeros.
				Util.Write(st, this.Unknown4);
				Util.WriteZeros(st, this.GetTotalSize() -
					(this.HeaderSize + 4));
			}
			
			foreach (Record child in Children)
			{
				child.Write(st);
			}
		}

		/// <summary>
		/// Size comes from type and position alone, not from children; the branches follow the same
		/// order as Write, so the size field and the bytes emitted agree.
		/// </summary>
		public override int GetTotalSize()
		{
			int size = 0;
			if (Type != AttributeType.Unknown100)
			{
				size = StringSize + 40;
			}
			else if (IsFirstMhodInMhyp)
			{
				size = ATTRIBUTE_100_SPECIAL_TOTAL_SIZE;
			}
			else
			{
				size = ATTRIBUTE_100_NORMAL_TOTAL_SIZE;
			}
			return size;
		}
		#endregion

		#region プロパティ

		private AttributeType m_Type;
		private int m_Unknown2;
		private int m_Unknown3;
		private int m_Unknown4;
		private int m_StringSize;
		private string m_DataString = "";

		/// <summary>
		/// True only for an Unknown100 record that is, by reference, the first entry of its sibling
		/// collection; inserting or reordering siblings changes the result and with it the written
		/// size.
		/// </summary>
		public bool IsFirstMhodInMhyp
		{
			get
			{
				return Type == AttributeType.Unknown100
					&& object.ReferenceEquals(this, Parent[0]);
			}
			
		}

		public AttributeType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}

		public int Unknown2
		{
			get
			{
				return m_Unknown2;
			}
			set
			{
				m_Unknown2 = value;
			}
		}

		public int Unknown3
		{
			get
			{
				return m_Unknown3;
			}
			set
			{
				m_Unknown3 = value;
			}
		}

		public int Unknown4
		{
			get
			{
				return m_Unknown4;
			}
			set
			{
				m_Unknown4 = value;
			}
		}

		public int StringSize
		{
			get
			{
				return m_StringSize;
			}
		}

		/// <summary>
		/// Rejects null and recomputes StringSize as the encoded byte count on every set, keeping
		/// the two in step.
		/// </summary>
		public string DataString
		{
			get { return m_DataString; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}	
				m_DataString = value;
				m_StringSize = Util.ENCODING_DATA.GetByteCount(m_DataString);
			}
		}

		#endregion

		/// <summary>
		/// The feed column prints a fixed 'x' character, not a stored value.
		/// </summary>
		public override string ToString()
		{
			return base.ToString() + string.Format(
				" : Type:{0} feed:{1} 1st:{2} {3}? {4}? {5}? Size:{6} String:\"{7}\"",
				this.Type,
				'x',
				this.IsFirstMhodInMhyp,
				this.Unknown2,
				this.Unknown3,
				this.Unknown4,
				Util.ENCODING_DATA.GetByteCount(this.DataString),
				this.DataString);
		}
	}

	#endregion

	#region RecordMHSD

	/// <summary>
	/// RecordMHSD record の概要の説明です。
	/// </summary>
	public sealed class RecordMHSD
		: RecordBodyHasSize
	{
		#region プロパティ

		public override RecordType RecordType
		{
			get { return RecordType.MHSD; }
		}

		public override int HeaderSize
		{
			get { return 96; }
		}
		
		public override string RecordDescription
		{
			get { return "main list element"; }
		}

		private ListType m_ListType;

		public ListType ListType
		{
			get	{ return m_ListType; }
		}

		#endregion

		#region コンストラクタ、ファイナライザ

		public RecordMHSD(Record parent, ListType listType)
			: base(parent)
		{
			m_ListType = listType;
		}

		/// <summary>
		/// The list type is the integer at offset 12, cast to ListType without a range check, so
		/// unrecognized values are kept and written back unchanged.
		/// </summary>
		public RecordMHSD(Record parent, byte[] data, int offset)
			: base(parent)
		{
			int headerSize, totalSize;
			GetHeader2(data, offset, out headerSize, out totalSize);
			int listType = Util.GetInt32(data, offset + 12 + 0);
			m_ListType = (ListType)listType;
			ReadChildren(data, offset + headerSize, totalSize - headerSize);
			SetFeedBytes(totalSize);
		}

		#endregion

		#region メソッド

		/// <summary>
		/// 12 prefix bytes plus the list type make 16, so HeaderSize - 16 = 80 zeros pad to the
		/// 96-byte header before the children.
		/// </summary>
		public override void Write(Stream st)
		{
			base.Write(st);
			Util.Write(st, (int)this.ListType);
			Util.WriteZeros(st, HeaderSize - 16);
			foreach (Record child in Children)
			{
				child.Write(st);
			}
		}

		#endregion

		public override string ToString()
		{
			return base.ToString() + string.Format(
				" : ListType:{0}",
				this.ListType);
		}
	}

	#endregion
}
