/*
 * Fetches the drive's telemetry log through a native object, keeps it as the DataOutput string
 * and, when SaveFile is set, writes it to that file. If a worker was created, execute resets the
 * status flags, raises OnStarted and runs doWork on the worker. Otherwise it runs doWork on the
 * caller's thread.
 */
using Interfaces;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace ManagedTDK
{
	public partial class Telemetry : Interfaces.ITelemetry, IDisposable
	{
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private Device device;
		private unsafe tdk.features.telemetry.Telemetry* telemetryLog;
		private string dataOutput;
		private string saveFile;

		/// <summary> 
		/// Initializes a new instance of the <see cref="Telemetry"/> class. 
		/// </summary>
		public unsafe Telemetry(Device device, [MarshalAs(UnmanagedType.U1)] bool createBackgroundWorker)
		{
			this.device = device;
			this.telemetryLog = Module1.fopen_Telemetry(this.device.getDevice());
			if (createBackgroundWorker == true)
				this.worker = createWorker(doWork);
		}

		~Telemetry()
		{
			Dispose(false);
		}

		public virtual string DataOutput
		{
			get { return this.dataOutput; }
		}
		public virtual string SaveFile
		{
			get { return this.saveFile; }
			set { this.saveFile = value; }
		}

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
			Module1.delete(this.telemetryLog);
			this.telemetryLog = null;
		}

		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			tdk.core.Payload* log = Module1.log_Telemetry(this.telemetryLog);
			// The string is built from the payload's reported length, not from a terminator. The
			// payload is deleted right after because only the managed string is kept.
			this.dataOutput = new string((sbyte*)Module1.data_Payload(log), 0, (int)Module1.length_Payload(log));
			Module1.delete(log);
			// A null or empty SaveFile skips the write; File.WriteAllText overwrites any existing
			// file.
			if (!string.IsNullOrEmpty(this.saveFile))
				File.WriteAllText(this.saveFile, this.dataOutput);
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
			// Without a worker, the log is fetched and saved before execute returns, and the
			// status flags are left unchanged.
			if (worker != null)
			{
				if (worker.IsBusy != true)
				{
					IsComplete = false;
					IsRunning = true;
					IsCanceled = false;
					OnStarted();
					worker.RunWorkerAsync();
				}
			}
			else
				doWork(null, null);
		}
	}
}
