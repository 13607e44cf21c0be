/*
 * Builds argument exceptions for callers to throw. The private constructor leaves only the static
 * factory methods, and each passes its arguments straight to the framework exception constructor.
 */
using System;

namespace Britero.Lib
{
	/// <summary>
	/// 呼び出し側がスローする例外を作成するファクトリです。
	/// </summary>
	public sealed class EF
	{
		private EF()
		{
		}

		public static ArgumentNullException ArgumentNullException(string paramName)
		{
			return new ArgumentNullException(paramName);
		}

		public static ArgumentNullException ArgumentNullException(string paramName, string message)
		{
			return new ArgumentNullException(paramName, message);
		}

		public static ArgumentException ArgumentException(string paramName, object value, string message)
		{
			// The value is appended to the message, so "too large" with 5 gives "too large (値:
			// 5)".
			return new ArgumentException(string.Format("{0} (値: {1})", message, value), paramName);
		}

		public static ArgumentOutOfRangeException ArgumentOutOfRangeException(string paramName, object value, string message)
		{
			return new ArgumentOutOfRangeException(paramName, value, message);
		}
	}
}
