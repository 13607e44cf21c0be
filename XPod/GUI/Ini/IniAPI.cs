using System;
using System.Text;
using System.Runtime.InteropServices;

namespace XPod.GUI.Ini
{
	/// <summary>
	/// API のラッパ
	/// </summary>
	class IniAPI
	{
		private IniAPI()
		{
		}

		//  API 宣言

		/// <summary>
		/// バッファサイズ
		/// </summary>
		private const int BUF_SIZE = 1024;
		
		/// <summary>
		/// プライベートプロファイル文字列
		/// </summary>
		/// <param name="section">[ ] に囲まれたセクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="defaultValue">値がない場合はこの値を返す</param>
		/// <param name="returnValue">値</param>
		/// <param name="size">returnValue のサイズ</param>
		/// <param name="filepath">iniファイル名</param>
		/// <returns>returnValue のサイズ</returns>
		[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern int GetPrivateProfileString(
			string section,
			string key,
			string defaultValue,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder returnValue,
			int size,
			string filepath);
		
		/// <summary>
		/// プライベートプロファイル文字列
		/// </summary>
		/// <param name="section">[ ] に囲まれたセクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="value">値</param>
		/// <param name="filepath">iniファイル名</param>
		/// <returns></returns>
		[DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern int WritePrivateProfileString(
			string section,
			string key,
			string value,
			string filepath);

		//  ラッパ

		/// <summary>
		/// プライベートプロファイル文字列を取得する
		/// </summary>
		/// <param name="filepath">iniファイル名</param>
		/// <param name="section">[ ] に囲まれたセクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="defaultValue">値がない場合はこの値を返す</param>
		/// <returns>値</returns>
		public static string GetString(
			string filepath,
			string section,
			string key,
			string defaultValue )
		{
			if( section == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "section" );
			}
			
			if( key == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "key" );
			}
			
			if( defaultValue == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "defaultValue" );
			}

			StringBuilder buf = new StringBuilder( BUF_SIZE + 1 );

			// The buffer holds BUF_SIZE characters, so longer values come back cut short without
			// any error.
			int size = GetPrivateProfileString( section, key, defaultValue, buf, BUF_SIZE, filepath );
            // The API returns a character count, which is never negative, so in practice the
            // buffer contents are always returned.
            if( size >= 0 )
			{
				return buf.ToString();
			}

			return defaultValue;
		}
		
		/// <summary>
		/// プライベートプロファイル文字列を書き込む
		/// </summary>
		/// <param name="filepath">iniファイル名</param>
		/// <param name="section">[ ] に囲まれたセクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="value">値</param>
		public static void WriteString(
			string filepath,
			string section,
			string key,
			string value )
		{
			if( section == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "section" );
			}
			
			if( key == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "key" );
			}
			
			if( value == null )
			{
				throw Britero.Lib.EF.ArgumentNullException( "value" );
			}

			int status = WritePrivateProfileString( section, key, value, filepath );
			// Zero means the write failed; the Win32 error is turned into an IOException so
			// callers do not need the error code.
			if( status == 0 )
			{
				int code = Marshal.GetLastWin32Error();
                string message = Windows.WinAPI.FormatMessage( code );
				
				throw new System.IO.IOException( message );
			}
		}
	}


	/// <summary>
	/// ini ファイルに関する例外
	/// </summary>
	public class IniException : Exception
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="message"></param>
		public IniException( string message ) : base( message )
		{
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="message"></param>
		public IniException( string message, Exception e ) : base( message, e )
		{
		}
	}
}
