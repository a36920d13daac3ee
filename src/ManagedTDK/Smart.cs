using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class Smart : Interfaces.ISmart, IDisposable
	{
		/// <summary>
		/// Guards against releasing the native SMART object twice.
		/// </summary>
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private Device device;
		private unsafe tdk.features.smart.SMART* smart;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public sealed override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				DisposeManagedResources();
			else
				DisposeUnmanagedResources();
		}

		private void DisposeManagedResources()
		{
			if (!this.isDisposed)
			{
				worker?.Dispose();

				DisposeUnmanagedResources();
				this.isDisposed = true;
			}
		}

		/// <summary>
		/// starts the feature
		/// </summary>
		public override void execute()
		{
			// With no worker, the SMART read runs synchronously, without the running flags or
			// OnStarted.
			if (worker != null)
			{
				if (worker.IsBusy != true)
				{
					// State is reset before OnStarted so that handlers see a run in progress.
					this.IsComplete = false;
					this.IsRunning = true;
					this.IsCanceled = false;
					OnStarted();
					worker.RunWorkerAsync();
				}
			}
			else
				doWork(null, null);
		}
	}
}
