using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class PerformanceBooster : Interfaces.IPerformanceBooster, IDisposable
	{
		/// <summary>
		/// Prevents the native force-flush object from being freed twice.
		/// </summary>
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private Device device;
		private unsafe tdk.features.force_flush.ForceFlush* forceFlush;

		/// <summary> 
		/// Initializes a new instance of the <see cref="PerformanceBooster"/> class. 
		/// </summary>
		public unsafe PerformanceBooster(Device device, [MarshalAs(UnmanagedType.U1)] bool createBackgroundWorker)
		{
			this.device = device;
			this.forceFlush = Module1.fopen_ForceFlush(this.device.getDevice());
			if (createBackgroundWorker == true)
				this.worker = createWorker(doWork);
		}

		~PerformanceBooster()
		{
			Dispose(false);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public sealed override void Dispose()
		{
			// The managed path releases the native object too, so the finalizer is suppressed
			// afterwards.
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
			// The worker is disposed before the native object it may be using is freed.
			if (!this.isDisposed)
			{
				worker?.Dispose();

				DisposeUnmanagedResources();

				this.isDisposed = true;
			}
		}

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.forceFlush);
			this.forceFlush = null;
		}

		/// <summary>
		/// starts the feature
		/// </summary>
		public override void execute()
		{
			startWork(this.worker, doWork);
		}

		public override void cancel()
		{
			this.IsCanceled = true;
		}

		/// <summary>
		/// Flushes the drive's write cache.
		/// </summary>
		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			Module1.execute_ForceFlush(this.forceFlush);
		}
	}
}
