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
		/// Initializes a new instance of the <see cref="HealthScan"/> class. 
		/// </summary>
		public unsafe HealthScan(Device device)
		{
			this.device = device;
			this.healthMetrics = Module1.fopen_HealthMetrics(this.device.getDevice());
			this.worker = createWorker(doWork);
		}

		~HealthScan()
		{
			Dispose(false);
		}

		/// <summary>
		/// Whether the drive was found healthy by the last run.
		/// </summary>
		public bool IsHealthy { get; private set; }

		/// <summary>
		/// The drive's estimated life remaining in percent, as of the last run.
		/// </summary>
		public int LifeRemaining { get; private set; }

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

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.healthMetrics);
			this.healthMetrics = null;
		}

		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			this.IsHealthy = Module1.isHealthy_HealthMetrics(this.healthMetrics);
			this.LifeRemaining = Module1.lifeRemaining_HealthMetrics(this.healthMetrics);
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
