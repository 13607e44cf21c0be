using System;
using System.Threading;
using Britero.Lib;

namespace Britero.Sipc {
	public class SystemLock : IDisposable {
		private Mutex m_Mutex;

		public static SystemLock Get(string name) {
			if (name == null) {
				throw EF.ArgumentNullException("name");
			}
			return new SystemLock("SIPC:SYSTEM_LOCK:" + name);
		}

		private SystemLock(string name) {
			if (name == null) {
				throw EF.ArgumentNullException("name");
			}
			bool ownerFlag;
			m_Mutex = new Mutex(true, name, out ownerFlag);
			if (! ownerFlag) {
				m_Mutex.WaitOne();
			}
		}

		public void Release() {
			this.Dispose();
		}

		private void InnerRelese() {
			if (m_Mutex != null) {
				m_Mutex.ReleaseMutex();
				m_Mutex = null;
			}
		}

		~SystemLock() {
			this.Dispose(false);
		}

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// GC で破棄される場合も、using で Dispose される場合も、
			// 明示的におまじないを唱える。
			this.InnerRelese();
		}
	}
}
