/*
 * Holds the application name of the SIPC server to operate on; the name is set once in the
 * constructor, where null is rejected, and is read-only afterwards.
 */
using System;
using Britero.Lib;

namespace Britero.Sipc {

	/// <summary>
	/// SipcController は、操作対象となる
	/// SIPC サーバのアプリケーション名を保持するクラスです。
	/// </summary>
	public class SipcController {

		/// <summary>
		/// サーバのアプリケーション名を示す文字列。
		/// </summary>
		private string m_ServerApplicationName;
		public string ServerApplicationName {
			get { return this.m_ServerApplicationName; }
		}

		public SipcController(string serverApplicationName) {
			if (serverApplicationName == null) {
				throw EF.ArgumentNullException("serverApplicationName");
			}
			m_ServerApplicationName = serverApplicationName;
		}
	}
}
