/*
 * Wraps two native health-scan objects for one device, a read scan and a data-integrity scan, and
 * runs them in sequence on a background worker. execute resets every status flag and progress
 * value, then starts the worker. Its doWork runs the read scan and then, unless canceled, the
 * data-integrity scan. Native code reports progress and polls cancellation through static
 * callbacks, which recover this instance from a GCHandle passed as an opaque pointer. Dispose or
 * the finalizer deletes both native objects.
 */
using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class DiagnosticScan : Interfaces.IDiagnosticScan, IDisposable
	{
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
		/// Initializes a new instance of the <see cref="DiagnosticScan"/> class. 
		/// </summary>
		public unsafe DiagnosticScan(Device device)
		{
			this.device = device;
			this.readScan = Module1.fopen_ReadScan(this.device.getDevice());
			this.dataIntegrity = Module1.fopen_DataIntegrityScan(this.device.getDevice());
			// Both can-enable answers are read once here and never refreshed, so doWork and the
			// public properties report the device as it was at construction.
			this.readScanCanEnable = Module1.canEnable_ReadScan(this.readScan);
			this.dataIntegrityCanEnable = Module1.canEnable_DataIntegrityScan(this.dataIntegrity);
			this.worker = createWorker(doWork);
		}

		~DiagnosticScan()
		{
			Dispose(false);
		}

		public override int ReadScanProgress
		{
			get { return this.readScanProgress; }
			protected set { this.readScanProgress = value; }
		}

		public override int DataIntegrityScanProgress
		{
			get { return this.dataIntegrityProgress; }
			protected set { this.dataIntegrityProgress = value; }
		}

		public override bool ReadScanCanEnable
		{
			get { return this.readScanCanEnable; }
		}

		public override bool DataIntegrityScanCanEnable
		{
			get { return this.dataIntegrityCanEnable; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
#pragma warning disable CA1063 // Implement IDisposable Correctly
		public sealed override void Dispose()
		{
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
			// Both paths end in DisposeUnmanagedResources; only the managed path checks isDisposed
			// and also disposes the worker.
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

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.readScan);
			this.readScan = null;
			Module1.delete(this.dataIntegrity);
			this.dataIntegrity = null;
		}

		/// <summary>
		/// Runs the read scan, then the data-integrity scan unless the run was canceled; each only
		/// where it can be enabled.
		/// </summary>
		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			// The handle keeps this instance reachable while native code holds its address as a
			// void pointer; the static callbacks turn that pointer back into this object.
			GCHandle handle = GCHandle.Alloc(this);
			void* callingClass = GCHandle.ToIntPtr(handle).ToPointer();
			// The delegates are kept in fields so they stay referenced for as long as the native
			// execute calls may invoke them.
			this.canceledDelegate = new IsCanceledDelegate(isCanceled);
			if (this.readScanCanEnable)
			{
				this.ReadScanIsRunning = true;
				this.progressDelegate = new ProgressDelegate(readScanProgressCallback);
				this.ReadScanPassed = Module1.execute_ReadScan(this.readScan, callingClass, this.progressDelegate, this.canceledDelegate);
				// IsCanceled is sampled after the native call returns, so a cancel that arrives
				// during the scan marks it canceled and not complete.
				this.ReadScanIsCanceled = this.IsCanceled;
				this.ReadScanIsComplete = !this.IsCanceled;
				this.ReadScanIsRunning = false;
			}
			// A cancel during the read scan skips the data-integrity scan, leaving its flags at
			// the false values execute set.
			if (this.dataIntegrityCanEnable && !this.IsCanceled)
			{
				this.DataIntegrityScanIsRunning = true;
				this.progressDelegate = new ProgressDelegate(dataIntegrityScanProgressCallback);
				this.DataIntegrityScanPassed = Module1.execute_DataIntegrityScan(this.dataIntegrity, callingClass, this.progressDelegate, this.canceledDelegate);
				this.DataIntegrityScanIsCanceled = this.IsCanceled;
				this.DataIntegrityScanIsComplete = !this.IsCanceled;
				this.DataIntegrityScanIsRunning = false;
			}
			// The handle is freed only after both native calls have returned, because the
			// callbacks dereference it.
			handle.Free();
		}


		/// <summary>
		/// starts the feature
		/// </summary>
		public override void execute()
		{

			// A call while the worker is still busy is ignored, so no status is reset mid-run.
			if (worker.IsBusy != true)
			{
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

		[return: MarshalAs(UnmanagedType.U1)]
		private static unsafe bool isCanceled(void* callingClass)
		{
			DiagnosticScan scan = (DiagnosticScan)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			return scan.IsCanceled;
		}

		private static unsafe void dataIntegrityScanProgressCallback(void* callingClass, byte progress)
		{
			DiagnosticScan scan = (DiagnosticScan)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;

			// The byte from native code is widened to the int property; readScanProgressCallback
			// does the same for the read scan.
			scan.DataIntegrityScanProgress = progress;
		}

		private static unsafe void readScanProgressCallback(void* callingClass, byte progress)
		{
			DiagnosticScan scan = (DiagnosticScan)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			scan.ReadScanProgress = progress;
		}
	}
}
