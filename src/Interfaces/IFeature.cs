using System;
using System.ComponentModel;

namespace Interfaces
{
	/// <summary>
	/// Base of every drive feature: the state of its run, its progress and the events around it.
	/// </summary>
	public abstract class IFeature : IDisposable
	{
		/// <summary>
		/// Raised when an asynchronous run starts.
		/// </summary>
		public event EventHandler Started;

		/// <summary>
		/// Raised when an asynchronous run ends.
		/// </summary>
		public event EventHandler Stopped;

		public bool IsRunning { get; protected set; }

		public bool IsComplete { get; protected set; }

		public bool IsCanceled { get; protected set; }

		/// <summary>
		/// Percent done, as the native callbacks report it.
		/// </summary>
		public int Progress { get; protected set; }

		public abstract void execute();

		public abstract void cancel();

		public abstract void Dispose();

		protected void OnStarted()
		{
			this.Started?.Invoke(this, EventArgs.Empty);
		}

		protected void OnStopped()
		{
			this.Stopped?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Makes the worker of an asynchronous feature: doWork, then runWorkerCompleted.
		/// </summary>
		protected BackgroundWorker createWorker(DoWorkEventHandler doWork)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += doWork;
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(runWorkerCompleted);
			return worker;
		}

		/// <summary>
		/// Starts doWork on the worker, or runs it on the caller's thread when there is none.
		/// </summary>
		protected void startWork(BackgroundWorker worker, DoWorkEventHandler doWork)
		{
			if (worker != null)
			{
				if (worker.IsBusy != true)
				{
					this.IsCanceled = false;
					this.IsComplete = false;
					this.IsRunning = true;
					OnStarted();
					worker.RunWorkerAsync();
				}
			}
			else
				doWork(null, null);
		}

		/// <summary>
		/// Ends a run on the worker; a run that ended with an error is not complete.
		/// </summary>
		protected void runWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.IsComplete = e.Error == null;
			this.IsRunning = false;
			OnStopped();
		}
	}
}
