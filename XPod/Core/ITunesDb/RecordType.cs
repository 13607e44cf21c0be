/*
 * Maps each four-character record tag to a singleton that knows which concrete record class parses
 * that tag. Each of the eight static instances registers itself under its name in a shared
 * case-insensitive table when it is constructed. FromName can then turn a tag read from a file
 * into the matching type, whose CreateRecordBody builds the record. Instances compare and hash by
 * their numeric ID rather than by reference or name.
 */
using System;
using System.Text;
using Britero.Lib;

namespace XPod.Core.ITunesDb
{
	///<summary>レコードの型を表現する抽象クラス</summary>
	[Serializable]
	public abstract class RecordType
	{
		/// <summary>
		/// Static initializers run in textual order, so this table must be declared before the
		/// static instances below. If it were moved below them, it would still be null when their
		/// constructors try to add themselves.
		/// </summary>
		private static readonly System.Collections.IDictionary m_Dict = System.Collections.Specialized.CollectionsUtil.CreateCaseInsensitiveHashtable();

		///<summary>名前を指定して RecordType オブジェクトのインスタンスを返す。</summary>
		public static RecordType FromName(string name)
		{
			if( name == null )
				throw EF.ArgumentNullException("name");
			// The lookup ignores case, so "MHYP" and "mhyp" give the same instance. A missing key
			// yields null from the table, which is turned into an ArgumentException.
			RecordType type = (RecordType)m_Dict[name];
			if( type == null )
				throw EF.ArgumentException("name", name, "未知のレコード名が使用されました。");
			return type;
		}

		///<summary>コンストラクタ。</summary>
		protected RecordType(string name, int id)
		{
			if( name == null )
				throw EF.ArgumentNullException("name");
			this.m_Name = name;
			this.m_ID = id;
			// A later instance with the same name replaces the earlier one in the table.
			m_Dict[name] = this;
			// The name is encoded once with ASCII, so each four-letter name gives four bytes.
			// GetBytes returns this same array every time, so callers must not change it.
			this.m_Bytes = Util.ENCODING_MARK.GetBytes(this.m_Name);
		}

		private string m_Name;
		///<summary>名称。</summary>
		public string Name { get { return this.m_Name; } }

		private int m_ID;
		///<summary>ID を取得する。</summary>
		protected int ID { get { return this.m_ID; } }

		private byte[] m_Bytes;
		///<summary>Name を Byte の配列に変換し、その配列を返す。</summary>
		public byte[] GetBytes() { return this.m_Bytes; }


		///<summary>RecordType に応じた RecordBody の具象クラスの Type を返す。</summary>
		public abstract Type GetBodyType();

		///<summary>RecordType に応じた RecordBody の具象クラスのインスタンスを新規に生成する。</summary>
		public abstract Record CreateRecordBody(Record parent, byte[] data, int offset);

		///<summary>文字列化</summary>
		public override string ToString() { return this.Name; }

		static public readonly RecordType MHBD = new _MHBD();
		static public readonly RecordType MHSD = new _MHSD();
		static public readonly RecordType MHLT = new _MHLT();
		static public readonly RecordType MHLP = new _MHLP();
		static public readonly RecordType MHIT = new _MHIT();
		static public readonly RecordType MHOD = new _MHOD();
		static public readonly RecordType MHYP = new _MHYP();
		static public readonly RecordType MHIP = new _MHIP();
		
		///<summary>文字列化</summary>
		public static implicit operator string(RecordType value) { return value == null ? null : value.ToString(); }

		///<summary>比較</summary>
		public override bool Equals(object value)
		{
			RecordType type = value as RecordType;
			// Equality and the hash code both rest on ID alone, which keeps them consistent when
			// instances are used as table keys.
			return type != null && type.ID == this.ID;
		}

		///<summary>ハッシュコード</summary>
		public override int GetHashCode()
		{
			return this.ID;
		}

		///<summary>比較</summary>
		public static bool operator ==(RecordType value1, RecordType value2)
		{
			// The casts to object make these null checks compare references. Without them, this
			// operator would call itself.
			if( ((object)value1) == null )
				return ((object)value2) == null;
			else if( ((object)value2) == null )
				return false;
			else
				return value1.ID == value2.ID;
		}

		///<summary>比較</summary>
		public static bool operator !=(RecordType value1, RecordType value2)
		{
			return !(value1 == value2);
		}

		// mhbd
		private class _MHBD : RecordType
		{
			/// <summary>
			/// Each nested type fixes a name and a distinct ID from 1 to 8. It creates the matching
			/// record class from the buffer at the given offset.
			/// </summary>
			public _MHBD() : base("mhbd", 1) { }
			public override Type GetBodyType() { return typeof(RecordMHBD); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHBD(parent, data, offset); }
		}
		// mhsd
		private class _MHSD : RecordType
		{
			public _MHSD() : base("mhsd", 2) { }
			public override Type GetBodyType() { return typeof(RecordMHSD); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHSD(parent, data, offset); }
		}
		// mhlt
		private class _MHLT : RecordType
		{
			public _MHLT() : base("mhlt", 3) { }
			public override Type GetBodyType() { return typeof(RecordMHLT); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHLT(parent, data, offset); }
		}
		// mhlp
		private class _MHLP : RecordType
		{
			public _MHLP() : base("mhlp", 4) { }
			public override Type GetBodyType() { return typeof(RecordMHLP); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHLP(parent, data, offset); }
		}
		// mhit
		private class _MHIT : RecordType
		{
			public _MHIT() : base("mhit", 5) { }
			public override Type GetBodyType() { return typeof(RecordMHIT); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHIT(parent, data, offset); }
		}
		// mhod
		private class _MHOD : RecordType
		{
			public _MHOD() : base("mhod", 6) { }
			public override Type GetBodyType() { return typeof(RecordMHOD); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHOD(parent, data, offset); }
		}
		// mhyp
		private class _MHYP : RecordType
		{
			public _MHYP() : base("mhyp", 7) { }
			public override Type GetBodyType() { return typeof(RecordMHYP); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHYP(parent, data, offset); }
		}
		// mhip
		private class _MHIP : RecordType
		{
			public _MHIP() : base("mhip", 8) { }
			public override Type GetBodyType() { return typeof(RecordMHIP); }
			public override Record CreateRecordBody(Record parent, byte[] data, int offset) { return new RecordMHIP(parent, data, offset); }
		}
	}
}
