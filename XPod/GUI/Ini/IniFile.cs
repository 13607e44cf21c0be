/*
 * Reads and writes a Windows ini file through a chain of indexers, going from file to section to
 * key. Each indexer access builds a small object that holds only the owning file, the section name
 * and the key name. Nothing is read or cached until a getter or Write is called on the key object,
 * and that call goes straight to IniAPI with the file path, section name and key name. Count,
 * enumeration and CopyTo on the section and key collections throw NotSupportedException, so
 * callers must already know the names they want.
 */
using System;

namespace XPod.GUI.Ini
{
	/// <summary>
	/// ini ファイル
	/// </summary>
	public class IniFile
	{
		/// <summary>
		/// ファイルパス
		/// </summary>
		string m_FilePath;

		/// <summary>
		/// ファイルパスを返す
		/// </summary>
		public string FilePath
		{
			get
			{
				return m_FilePath;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		public IniFile( string filepath )
		{
			if( filepath == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "filepath" );
			}
			
			// A rooted path is kept as given. A relative one is combined with the application base
			// directory and normalized, so the working directory does not matter: "kki.ini" under
			// base "C:\App\" becomes "C:\App\kki.ini".
			if( System.IO.Path.IsPathRooted( filepath ) )
			{
				m_FilePath = filepath;
			}
			else
			{
				m_FilePath = System.IO.Path.GetFullPath( System.IO.Path.Combine( System.AppDomain.CurrentDomain.BaseDirectory, filepath ) );
			}

			// Created once per file; it holds a back-reference so that keys can reach FilePath.
			m_Sections = new IniSections( this );
		}

		/// <summary>
		/// セクション集合
		/// </summary>
		IIniSections m_Sections;

		/// <summary>
		/// セクション集合を返す
		/// </summary>
		public IIniSections Sections
		{
			get
			{
				return m_Sections;
			}
		}

		/// <summary>
		/// セクションを名前で返す
		/// </summary>
		public IIniSection this[ string name ]
		{
			get
			{
				return Sections[name];
			}
		}

		/// <summary>
		/// IniSections
		/// </summary>
		private class IniSections : IIniSections
		{
			//  プロパティ

			IniFile m_IniFile;

			/// <summary>
			/// IniFile を返す
			/// </summary>
			public IniFile IniFile
			{
				get
				{
					return m_IniFile;
				}
			}

			//  コンストラクタ

			public IniSections( IniFile ini )
			{
				m_IniFile = ini;
			}

			//  メンバ

			public int Count
			{
				get
				{
					// Section names are never listed, so only the name indexer works on this
					// collection.
					throw new NotSupportedException();
				}
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				throw new NotSupportedException();
			}

			public bool IsSynchronized
			{
				get
				{
					return false;
				}
			}

			public object SyncRoot
			{
				get
				{
					return this;
				}
			}

			public void CopyTo( Array array, int index )
			{
				throw new NotSupportedException();
			}

			public IIniSection this[ string name ]
			{
				get
				{
					if( name == null )
					{
						throw Britero.Lib.EF.ArgumentNullException( "name" );
					}
					
					// Returns a new object on every access, and the file is not touched, so a
					// section that does not exist still gives a usable object.
					return new IniSection( this.IniFile, name );
				}
			}
		}

		/// <summary>
		/// IniSection
		/// </summary>
		private class IniSection : IIniSection
		{
			//  プロパティ

			IniFile m_IniFile;

			/// <summary>
			/// IniFile を返す
			/// </summary>
			public IniFile IniFile
			{
				get
				{
					return m_IniFile;
				}
			}

			string m_Name;

			/// <summary>
			/// セクション名を返す
			/// </summary>
			public string Name
			{
				get
				{
					return m_Name;
				}
			}
					
			/// <summary>
			/// ini キー集合を返す
			/// </summary>
			IIniKeys m_Keys;
	
			/// <summary>
			/// ini キー集合を返す
			/// </summary>
			public IIniKeys Keys
			{
				get
				{
					return m_Keys;
				}
			}

			//  コンストラクタ

			public IniSection( IniFile ini, string name )
			{
				m_IniFile = ini;
				m_Name = name;

				// Each section object gets its own key collection, which points back to it for the
				// section name.
				m_Keys = new IniKeys( this );
			}

			//  メンバ

			/// <summary>
			/// キーを名前で返す
			/// </summary>
			public IIniKey this[ string name ]
			{
				get
				{
					return Keys[name];
				}
			}
		}
		
		/// <summary>
		/// IniKeys
		/// </summary>
		private class IniKeys : IIniKeys
		{
			//  プロパティ

			IniSection m_Section;

			/// <summary>
			/// IniFile を返す
			/// </summary>
			public IniFile IniFile
			{
				get
				{
					return m_Section.IniFile;
				}
			}

			/// <summary>
			/// セクションを返す
			/// </summary>
			public IIniSection Section
			{
				get
				{
					return m_Section;
				}
			}

			//  コンストラクタ

			public IniKeys( IniSection section )
			{
				m_Section = section;
			}

			//  メンバ

			public int Count
			{
				get
				{
					throw new NotSupportedException();
				}
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				throw new NotSupportedException();
			}

			public bool IsSynchronized
			{
				get
				{
					return false;
				}
			}

			public object SyncRoot
			{
				get
				{
					return this;
				}
			}

			public void CopyTo(Array array, int index)
			{
				throw new NotSupportedException();
			}

			public IIniKey this[string name]
			{
				get
				{
					if( name == null )
					{
						throw Britero.Lib.EF.ArgumentNullException( "name" );
					}
					
					// Also returns a new object per access; the key's presence is only checked
					// when a getter runs.
					return new IniKey( m_Section, name );
				}
			}
		}
		
		/// <summary>
		/// IniKey
		/// </summary>
		private class IniKey : IIniKey
		{
			//  プロパティ
	
			/// <summary>
			/// セクションを返す
			/// </summary>
			IIniSection m_Section;

			/// <summary>
			/// IniFile を返す
			/// </summary>
			public IniFile IniFile
			{
				get
				{
					return m_Section.IniFile;
				}
			}

			/// <summary>
			/// セクションを返す
			/// </summary>
			public IIniSection Section
			{
				get
				{
					return m_Section;
				}
			}

			/// <summary>
			/// 名前を返す
			/// </summary>
			string m_Name;

			/// <summary>
			/// 名前を返す
			/// </summary>
			public string Name
			{
				get
				{
					return m_Name;
				}
			}
			
			/// <summary>
			/// デフォルト値
			/// </summary>
			private static readonly string DEFAULT_VALUE = "\x01";
			
			//  コンストラクタ

			public IniKey( IniSection section, string name )
			{
				m_Section = section;
				m_Name = name;
			}

			//  メンバ

			public string GetString()
			{
				// Passes a sentinel default so that a missing key can be told apart from an empty
				// value. A stored value equal to the sentinel is also reported as missing.
				string v = GetString( DEFAULT_VALUE );
				if( v == DEFAULT_VALUE )
				{
					throw new IniException( String.Format( "値が見つかりません。セクション:'{0}' キー:'{1}' ファイル:'{2}'", Section.Name, Name, this.IniFile.FilePath ) );
				}

				return v;
			}

			public string GetString( string defaultValue )
			{
				if( defaultValue == null )
				{
					throw Britero.Lib.EF.ArgumentNullException( "defaultValue" );
				}

				return IniAPI.GetString( this.IniFile.FilePath, Section.Name, Name, defaultValue );
			}
			
			public int GetInt32()
			{
				try
				{
					// Only FormatException is caught, so a missing key still throws IniException
					// and an out-of-range value throws OverflowException; unparsable text gives 0.
					return Int32.Parse( GetString() );
				}
				catch( FormatException )
				{
					return 0;
				}
			}

			public int GetInt32( int defaultValue )
			{
				try
				{
					// The default goes to the API as text, so a missing key parses back to it. Any
					// failure also returns it: with default 5, a missing key or "abc" both give 5.
					return Int32.Parse( GetString( defaultValue.ToString() ) );
				}
				catch( Exception )
				{
					return defaultValue;
				}
			}

			public double GetDouble()
			{
				try
				{
					return Double.Parse( GetString() );
				}
				catch( FormatException )
				{
					return 0;
				}
			}

			public double GetDouble( double defaultValue )
			{
				try
				{
					// ToString and Parse both use the current culture, so the text default
					// round-trips.
					return Double.Parse( GetString( defaultValue.ToString() ) );
				}
				catch( Exception )
				{
					return defaultValue;
				}
			}

			public decimal GetDecimal()
			{
				try
				{
					return Decimal.Parse( GetString() );
				}
				catch( FormatException )
				{
					return new decimal(0);
				}
			}


			public decimal GetDecimal( decimal defaultValue )
			{
				try
				{
					return Decimal.Parse( GetString( defaultValue.ToString() ) );
				}
				catch( Exception )
				{
					return defaultValue;
				}
			}

			public bool GetBool()
			{
				// Unlike the other parameterless getters, a missing key gives false instead of an
				// exception.
				return GetBool( false );
			}

			public bool GetBool( bool defaultValue )
			{
				// The bool is stored as an integer where any nonzero value is true: "2" gives
				// true, "0" gives false, and "yes" fails to parse and gives the default.
				return GetInt32( (defaultValue ? 1 : 0) ) != 0;
			}

			//  書き込みエクスペリメンタル

			public void Write( string value )
			{
				if( value == null )
				{
					throw Britero.Lib.EF.ArgumentNullException( "value" );
				}

				// Writes go directly to the file; IniAPI throws IOException with the system
				// message if the write fails.
				IniAPI.WriteString( this.IniFile.FilePath, Section.Name, Name, value );
			}
			
			public void Write( int value )
			{
				Write( value.ToString() );
			}

			public void Write( double value )
			{
				Write( value.ToString() );
			}

			public void Write( decimal value )
			{
				Write( value.ToString() );
			}

			public void Write( bool value )
			{
				// Written as 1 or 0 so that GetBool reads it back.
				Write( (value ? 1 : 0) );
			}
		}
	}
}
