using Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class SystemTuner : Interfaces.ISystemTuner, IDisposable
	{
		private bool isDisposed = false;
		/// <summary>
		/// A single instance holds several native config objects, and all of them are freed
		/// together on disposal.
		/// </summary>
		private bool isPortable;
		private BackgroundWorker worker;
		private List<Interfaces.IDevice> devices;
		private unsafe tdk.features.system_tuner.ConfigDefrag* configDefrag;
		private unsafe tdk.features.system_tuner.ConfigRSTCache* configRSTCache;
		private unsafe tdk.features.system_tuner.ConfigReadyBoost* configReadyBoost;
		private unsafe tdk.features.system_tuner.ConfigSuperFetch* configSuperfetch;
		private unsafe tdk.features.system_tuner.ConfigDIPM* configDIPM;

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
				// Dispose managed resources
				worker?.Dispose();

				DisposeUnmanagedResources();
				this.isDisposed = true;
			}
		}

		/// <summary>
		/// scans the Pc and populates optimization items
		/// </summary>
		public override void scan()
		{
			// A scan requested while one is already running is ignored.
			if (worker.IsBusy != true)
			{
				this.IsCanceled = false;
				this.IsComplete = false;
				IsRunning = true;
				OnStarted();
				// The item list is replaced before the worker starts, so results from an earlier
				// scan are never mixed in.
				SystemTunerItems = new List<SystemTunerItem>();
				worker.RunWorkerAsync();
			}
		}

		private void runWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Completion is set even when the worker ended with an error or was cancelled, because
			// e is never inspected.
			this.IsComplete = true;
			this.IsRunning = false;
			OnStopped();
		}
	}
}
