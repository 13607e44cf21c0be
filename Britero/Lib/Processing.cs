/*
 * Defines a process that reports progress item by item. Before each item, the implementation
 * raises Process with a zero-based position and a name, and a handler can stop the run by setting
 * Cancel. ProcessingBase keeps the position counter and the canceled flag, so derived DoProcess
 * code only calls StartNext and stops when it returns false.
 */
using System;

namespace Britero.Lib
{
	/// <summary>
	/// 進行状況を通知しながら実行する処理です。
	/// </summary>
	public interface IProcessing
	{
		/// <summary>
		/// 処理の名前です。
		/// </summary>
		string ProcessName { get; }

		/// <summary>
		/// 処理する項目の数です。負の値は総数が分からないことを示します。
		/// </summary>
		int Total { get; }

		/// <summary>
		/// 各項目の処理を始める前に発生します。
		/// </summary>
		event ProcessEventHandler Process;

		/// <summary>
		/// 処理を実行します。
		/// </summary>
		void DoProcess();
	}

	public delegate void ProcessEventHandler(object sender, ProcessEventArgs e);

	/// <summary>
	/// 始める項目の位置 (0 から) と名前です。Cancel を true にすると処理を中止します。
	/// </summary>
	public class ProcessEventArgs : EventArgs
	{
		private readonly int m_Position;
		private readonly string m_JobName;
		/// <summary>
		/// Starts false. StartNext reads it back after all handlers have run on the same object, so
		/// the value the last handler leaves decides.
		/// </summary>
		private bool m_Cancel = false;

		public ProcessEventArgs(int position, string jobName)
		{
			m_Position = position;
			m_JobName = jobName;
		}

		public int Position
		{
			get { return m_Position; }
		}

		public string JobName
		{
			get { return m_JobName; }
		}

		public bool Cancel
		{
			get { return m_Cancel; }
			set { m_Cancel = value; }
		}
	}

	/// <summary>
	/// IProcessing の基本実装です。派生クラスは DoProcess の各項目の前で StartNext を呼びます。
	/// </summary>
	public abstract class ProcessingBase : IProcessing
	{
		private readonly string m_ProcessName;
		private readonly int m_Total;
		private int m_Position = 0;
		private bool m_Canceled = false;

		public event ProcessEventHandler Process;

		protected ProcessingBase(string processName, int total)
		{
			if (processName == null)
				throw EF.ArgumentNullException("processName");
			m_ProcessName = processName;
			m_Total = total;
		}

		public string ProcessName
		{
			get { return m_ProcessName; }
		}

		public int Total
		{
			get { return m_Total; }
		}

		/// <summary>
		/// ハンドラが処理を中止させたかどうかです。
		/// </summary>
		public bool Canceled
		{
			get { return m_Canceled; }
		}

		public abstract void DoProcess();

		/// <summary>
		/// 次の項目を始めることを通知します。中止されたら false を返します。
		/// </summary>
		protected bool StartNext(string jobName)
		{
			// Once canceled, the run stays canceled: later calls return false without raising the
			// event or advancing the position.
			if (m_Canceled)
				return false;
			// The position advances on every call that gets this far, whether or not any handler
			// is attached, so the first item is 0.
			ProcessEventArgs e = new ProcessEventArgs(m_Position++, jobName);
			if (Process != null)
				Process(this, e);
			m_Canceled = e.Cancel;
			return !m_Canceled;
		}
	}
}
