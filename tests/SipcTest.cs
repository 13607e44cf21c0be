/*
 * Checks named system locks, the start and stop events of the singleton IPC server, and a client
 * sending to a name that no server holds.
 */
using System;
using System.Threading;
using Britero.Sipc;
using NUnit.Framework;

namespace Kki.Tests
{
	public class SipcTest
	{
		[Test]
		public void SystemLockIsTakenAndReleased()
		{
			// The same name can be taken again once released, whether by Release or by disposing.
			SystemLock first = SystemLock.Get("kki-test");
			first.Release();
			using (SystemLock again = SystemLock.Get("kki-test")) { }
			// a holder that ended without releasing leaves the lock to the next one
			Thread holder = new Thread(() => SystemLock.Get("kki-test-abandoned"));
			holder.Start();
			holder.Join();
			using (SystemLock taken = SystemLock.Get("kki-test-abandoned")) { }
		}

		[Test]
		public void SingletonServerStartsAndStops()
		{
			SipcServer server = new SipcServer("kki-test-server");
			int started = 0, stopped = 0;
			server.Started += delegate { started++; };
			server.Stopped += delegate { stopped++; };
			Assert.IsTrue(server.CanStart);
			server.StartSingleton(false);
			Assert.IsTrue(server.IsRunning);
			// Started and Stopped each fire once, on StartSingleton and on Stop.
			Assert.AreEqual(1, started);
			server.Stop();
			Assert.IsFalse(server.IsRunning);
			Assert.AreEqual(1, stopped);
		}

		[Test]
		public void SendWithoutServerThrowsAndBroadcastReturns()
		{
			SipcClient client = new SipcClient("kki-test-nobody");
			Assert.IsFalse(client.IsServerAlive);
			Assert.Throws<SipcServerNotFoundException>(() => client.Send("hello", "data"));
			// The three-argument Send with true returns IntPtr.Zero instead of throwing when no
			// server answers.
			Assert.AreEqual(IntPtr.Zero, client.Send("stopping", 42, true));
		}
	}
}
