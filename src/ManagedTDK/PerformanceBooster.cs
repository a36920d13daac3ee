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
	}
}
