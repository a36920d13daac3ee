using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class HealthScan : Interfaces.IHealthScan, IDisposable
	{
		/// <summary>
		/// Prevents the worker and the native metrics object from being released twice.
		/// </summary>
		private bool isDisposed = false;
		private BackgroundWorker worker;
		private Device device;
		private unsafe tdk.features.health_metrics.HealthMetrics* healthMetrics;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public sealed override void Dispose()
		{
			// Finalization is suppressed only after the managed path has freed the native object.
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
			{
				// Dispose managed resources
				DisposeManagedResources();
			}
			else
			{
				// Dispose of unmanaged resources
				DisposeUnmanagedResources();
			}
		}

		private void DisposeManagedResources()
		{
			// The worker is disposed before the native object it may use is freed.
			if (!isDisposed)
			{
				// Dispose managed resources
				worker?.Dispose();

				DisposeUnmanagedResources();

				isDisposed = true;
			}
		}

		/// <summary>
		/// starts the feature
		/// </summary>
		public override void execute()
		{
			// This dereferences worker without a null check, so it assumes the worker was created.
			if (worker.IsBusy != true)
			{
				// Flags are reset before OnStarted so that listeners see a fresh running state.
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
	}
}
