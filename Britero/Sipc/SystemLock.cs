/*
 * Cross-process lock built on a named mutex: Get prefixes the name, the constructor blocks until
 * this thread owns the mutex, and Dispose releases and closes it, so Dispose must run on the
 * acquiring thread.
 */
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
			// ownerFlag is true only when this call created the mutex and got initial ownership;
			// otherwise WaitOne must acquire it.
			m_Mutex = new Mutex(true, name, out ownerFlag);
			if (! ownerFlag) {
				try {
					m_Mutex.WaitOne();
				}
				catch (AbandonedMutexException) {
					// 前の持ち主が解放せずに終了した。ミューテックスはこのスレッドのもの。
				}
			}
		}

		public void Release() {
			this.Dispose();
		}

		private void InnerRelease() {
			if (m_Mutex != null) {
				m_Mutex.ReleaseMutex();
				m_Mutex.Close();
				// Nulling the field makes repeated Dispose or Release calls no-ops.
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
			// ミューテックスを解放できるのは取得したスレッドだけなので、
			// GC (ファイナライザ スレッド) で破棄される場合は解放しない。
			if (disposing) {
				this.InnerRelease();
			}
		}
	}
}
