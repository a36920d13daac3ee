using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class DiagnosticScan : Interfaces.IDiagnosticScan, IDisposable
	{
		/// <summary>
		/// Guards DisposeManagedResources so a second Dispose call releases nothing twice.
		/// </summary>
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private Device device;
		private unsafe tdk.features.health_scan.DataIntegrityScan* dataIntegrity;
		private unsafe tdk.features.health_scan.ReadScan* readScan;
		private bool dataIntegrityCanEnable;
		private int dataIntegrityProgress;

		private bool readScanCanEnable;
		private int readScanProgress;

		private ProgressDelegate progressDelegate;
		private IsCanceledDelegate canceledDelegate;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
#pragma warning disable CA1063 // Implement IDisposable Correctly
		public sealed override void Dispose()
		{
			// Dispose(true) frees the worker and then the native scan objects, so SuppressFinalize
			// after it keeps the finalizer path from freeing them again.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
#pragma warning restore CA1063 // Implement IDisposable Correctly

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The finalizer path (disposing false) skips the isDisposed check and calls
			// DisposeUnmanagedResources directly.
			if (disposing) // release managed resources
				DisposeManagedResources();
			else // release unmanaged resources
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

			// A second execute while the worker is busy is ignored rather than queued, and the
			// state of the running scan is left untouched.
			if (worker.IsBusy != true)
			{
				// Both sub-scan states are reset before the worker starts, so a rerun never
				// reports progress or completion left over from the previous run.
				this.ReadScanIsCanceled = false;
				this.ReadScanIsComplete = false;
				this.ReadScanIsRunning = false;
				this.ReadScanProgress = 0;

				this.DataIntegrityScanIsCanceled = false;
				this.DataIntegrityScanIsComplete = false;
				this.DataIntegrityScanIsRunning = false;
				this.DataIntegrityScanProgress = 0;

				this.IsCanceled = false;
				this.IsComplete = false;
				this.IsRunning = true;
				OnStarted();
				worker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// cancels the feature
		/// </summary>
		public override void cancel()
		{
			//cancel
			this.IsCanceled = true;
		}

		/// <summary>
		/// The native side reads this as a one-byte boolean, so the marshalled return must stay U1.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private static unsafe bool isCanceled(void* callingClass)
		{
			// callingClass is a GCHandle to this instance passed through native code; the handle
			// must stay allocated for as long as native code can call back.
			DiagnosticScan scan = (DiagnosticScan)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			return scan.IsCanceled;
		}

		/// <summary>
		/// Progress arrives as a byte, so it can only range from 0 to 255.
		/// </summary>
		private static unsafe void dataIntegrityScanProgressCallback(void* callingClass, byte progress)
		{
			DiagnosticScan scan = (DiagnosticScan)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;

			scan.DataIntegrityScanProgress = progress;
		}

		private static unsafe void readScanProgressCallback(void* callingClass, byte progress)
		{
			DiagnosticScan scan = (DiagnosticScan)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			scan.ReadScanProgress = progress;
		}
	}
}
