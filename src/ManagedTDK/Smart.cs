/*
 * Reads the drive's SMART health log through a native object and exposes six of its counters as
 * name/value items in Attributes. If a worker was created, execute resets the status flags, raises
 * OnStarted and runs doWork on the worker. Otherwise it calls doWork directly on the caller's
 * thread, with no flag changes. Dispose or the finalizer deletes the native object.
 */
using Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class Smart : Interfaces.ISmart, IDisposable
	{
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private Device device;
		private unsafe tdk.features.smart.SMART* smart;

		/// <summary> 
		/// Initializes a new instance of the <see cref="Smart"/> class. 
		/// </summary>
		public unsafe Smart(Device device, [MarshalAs(UnmanagedType.U1)] bool createBackgroundWorker)
		{
			this.device = device;
			this.smart = Module1.fopen_SMART(this.device.getDevice());
			// createBackgroundWorker decides which of the two paths execute takes.
			if (createBackgroundWorker == true)
				this.worker = createWorker(doWork);
		}

		~Smart()
		{
			Dispose(false);
		}

		/// <summary>
		/// The drive's SMART / health-log attributes, as of the last run.
		/// </summary>
		public List<DeviceInformationItem> Attributes { get; private set; }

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

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.smart);
			this.smart = null;
		}

		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			tdk.features.smart.HealthLog log = Module1.healthLog_SMART(this.smart);
			// Each run replaces Attributes with a new list, so a reference a caller took earlier
			// keeps the old values.
			this.Attributes = new List<DeviceInformationItem>
			{
				new DeviceInformationItem("Percentage Used", log.percentageUsed.ToString()),
				new DeviceInformationItem("Data Units Read", log.dataUnitsRead.ToString()),
				new DeviceInformationItem("Data Units Written", log.dataUnitsWritten.ToString()),
				new DeviceInformationItem("Host Read Commands", log.hostReadCommands.ToString()),
				new DeviceInformationItem("Host Write Commands", log.hostWriteCommands.ToString()),
				new DeviceInformationItem("Power Cycles", log.powerCycles.ToString()),
			};
		}

		public override void cancel()
		{
			this.IsCanceled = true;
		}

		/// <summary>
		/// starts the feature
		/// </summary>
		public override void execute()
		{
			// Without a worker, the read completes before execute returns; Attributes stays null
			// until the first run.
			if (worker != null)
			{
				// A call while the worker is busy is ignored.
				if (worker.IsBusy != true)
				{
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
