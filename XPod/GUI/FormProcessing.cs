/*
 * Runs an IProcessing job on a worker thread behind a modal progress dialog. The form's Load
 * starts a 100 ms timer, and the first tick after the form is visible starts the worker. The
 * worker subscribes to the job's Process event, runs DoProcess and then closes the form. Each
 * Process event updates the progress bar, title and label on the UI thread, and it carries back
 * any stop request made with Cancel or Escape. Start returns whether the job ran to the end and
 * rethrows any exception the job raised.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Britero.Lib;
using Britero.Sipc;

namespace XPod.GUI
{
	/// <summary>
	/// FormProcessing ̊Tvł₢܂B
	/// </summary>
	public class FormProcessing : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button ButtonCancel;
		private IProcessing m_Processing;
		private System.Windows.Forms.Label LabelJobName;
		/// <summary>
		/// Set on the worker thread and rethrown by Start on the caller's thread once the dialog
		/// has closed.
		/// </summary>
		private Exception m_Exception = null;
		private bool m_Result = false;
		/// <summary>
		/// Set on the UI thread by Stop. The worker reads it only at the next Process event, so a
		/// stop takes effect only when the job raises one.
		/// </summary>
		private bool m_Stop = false;
		private System.Windows.Forms.ProgressBar ProgressBar;
		private System.Windows.Forms.Timer timer1;
		private bool m_Canceled = false;
		private Thread m_Worker = null;
		private VoidDelegate InvokeClose;
		private SetProcessDelegate InvokeSetProcess;
		private System.ComponentModel.IContainer components;
		
		#region Form Code

		public FormProcessing()
		{
			//
			// Windows t H[ fUC i[ ŕKv܂B
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// gpׂ̂Ẵ\[XɌ菈s܂B
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows t H[ fUCi[Ő삳ꂽR[h 
		/// <summary>
		/// fUCi[ TvgŎgp܂B
		/// C̃\bḐeύXނɂ́A\bh eB^gp
		/// Ă͂B
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormProcessing));
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.LabelJobName = new System.Windows.Forms.Label();
			this.ProgressBar = new System.Windows.Forms.ProgressBar();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.ButtonCancel.Location = new System.Drawing.Point(312, 68);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.TabIndex = 0;
			this.ButtonCancel.Text = "中止";
			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
			// 
			// LabelJobName
			// 
			this.LabelJobName.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.LabelJobName.Location = new System.Drawing.Point(8, 8);
			this.LabelJobName.Name = "LabelJobName";
			this.LabelJobName.Size = new System.Drawing.Size(400, 64);
			this.LabelJobName.TabIndex = 1;
			// 
			// ProgressBar
			// 
			this.ProgressBar.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.ProgressBar.Location = new System.Drawing.Point(16, 36);
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.Size = new System.Drawing.Size(380, 23);
			this.ProgressBar.Step = 1;
			this.ProgressBar.TabIndex = 3;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// FormProcessing
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(414, 99);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.ButtonCancel,
																		  this.ProgressBar,
																		  this.LabelJobName});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(10000, 126);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(422, 126);
			this.Name = "FormProcessing";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "...";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormProcessing_KeyDown);
			this.Load += new System.EventHandler(this.FormProcessing_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#endregion

		public IProcessing Processing 
		{
			get 
			{
				return m_Processing;
			}
		}
					
		/// <summary>
    /// tH[v\܂B
		/// </summary>
		/// <returns>OɃtH[v\Ă true A\Ă false B</returns>
		public static bool Start(Form parent, IProcessing processing)
		{
      bool result;
      // The lock is held for the whole dialog run, and using releases it even when the job's
      // exception is rethrown below.
      using (SystemLock sipcLock = XPodSipc.GetCommandLock())
      {
        if (processing == null)
          throw EF.ArgumentNullException("processing");

        FormProcessing form = new FormProcessing();
        form.m_Processing = processing;
        form.InvokeClose = new VoidDelegate(form.Close);
        form.InvokeSetProcess = new SetProcessDelegate(form.SetProcess);
        // Blocks until the worker's BeginInvoke closes the form.
        form.ShowDialog(parent);
        form.Dispose();
        if (parent != null)
          parent.Focus();

        if (form.m_Exception != null)
          throw form.m_Exception;

        result = form.m_Result;
      }
      return result;
		}
		
		
		private void FormProcessing_Load(object sender, System.EventArgs e)
		{
			timer1.Interval = 100;
			timer1.Start();
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Waiting until the form is visible means the worker's Invoke calls find a window that
			// is already shown.
			if (Visible) 
			{
				timer1.Stop();
				ProcessStart();
			}
		}

		private void ButtonCancel_Click(object sender, System.EventArgs e)
		{
			Stop();
		}

		private void Stop()
		{
			ButtonCancel.Enabled = false;
			m_Stop = true;
		}

		private void FormProcessing_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode) 
			{
				case Keys.Escape:	// fAI֖߂
					Stop();
					e.Handled = true;
					break;
      }
		}


		private void ProcessStart()
		{
			m_Worker = new Thread(new ThreadStart(Process));
			m_Worker.Start();
		}

		private delegate void SetProcessDelegate(int position, string jobName);

		private void SetProcess(int position, string jobName)
		{
			int total = Processing.Total;

			ProgressBar.Minimum = 0;
			ProgressBar.Maximum = Math.Abs(total);
			// Example: with total 200 and position 50, Value is 50 and the title reads "Name
			// (50/200)". With total -100 and position 250, Maximum is 100 and Value is 250 % -100
			// = 50, because the C# remainder takes the sign of the dividend; the title reads "Name
			// (250)".
			ProgressBar.Value = position % total;

			if (total >= 0)
				this.Text = string.Format("{0} ({1:#,##0}/{2:#,##0})", Processing.ProcessName, position, total);
			else
				this.Text = string.Format("{0} ({1:#,##0})", Processing.ProcessName, position);

			LabelJobName.Text = jobName;
		}

		private void ProcessNext(object sender, ProcessEventArgs e)
		{
			// Invoke waits until the UI update has finished before the stop check runs.
			Invoke(
				InvokeSetProcess, 
				new object[] { e.Position, e.JobName });
			
			if (m_Stop)
				e.Cancel = m_Canceled = true;
		}

		private delegate void VoidDelegate();
		
		private void Process()
		{
			Processing.Process += new ProcessEventHandler(ProcessNext);
			try
			{
				Processing.DoProcess();
			}
			catch (Exception ex) 
			{
				m_Canceled = true;
				m_Exception = ex;
			}

			// An exception also sets m_Canceled, so m_Result is true only when DoProcess returned
			// and no event saw a stop request.
			m_Result = !m_Canceled;

			// BeginInvoke returns at once, so the worker thread can end while the UI thread closes
			// the form.
			BeginInvoke(
				InvokeClose,
        new object[0]);
		}

	}
}
