/*
 * Wraps a native optimizer object for one device. execute hands doWork and the worker to the
 * inherited startWork; the worker is null unless the constructor was asked to create one. Native
 * code reports progress and polls cancellation through static callbacks that recover this instance
 * from a GCHandle. A run that ends without cancel stores its time in the registry under a key
 * built from the device's serial number and partition letter, and updateLastRunTime reads it back
 * into LastRun.
 */
using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class Optimizer : Interfaces.IOptimizer, IDisposable
	{
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private ProgressDelegate progressDelegate;
		private IsCanceledDelegate canceledDelegate;

		private Device device;
		private unsafe tdk.features.optimizer.Optimizer* optimizer;

		/// <summary> 
		/// Initializes a new instance of the <see cref="Optimizer"/> class. 
		/// </summary>
		public unsafe Optimizer(Device device, [MarshalAs(UnmanagedType.U1)] bool createBackgroundWorker)
		{
			this.device = device;
			this.optimizer = Module1.fopen_Optimizer(this.device.getDevice());
			if (createBackgroundWorker == true)
				this.worker = createWorker(doWork);
			// LastRun is filled at construction so it is available before any run.
			updateLastRunTime();
		}

		~Optimizer()
		{
			Dispose(false);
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
			Module1.delete(this.optimizer);
			this.optimizer = null;
		}

		/// <summary>
		/// starts the feature
		/// </summary>
		public override void execute()
		{
			startWork(this.worker, doWork);
		}

		/// <summary>
		/// Runs TRIM; a run that was not canceled records its time.
		/// </summary>
		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			// Fields keep the delegates referenced while execute_Optimizer may call them; the
			// GCHandle passes this instance to native code as a pointer and is freed once the call
			// returns.
			this.progressDelegate = new ProgressDelegate(progressCallback);
			this.canceledDelegate = new IsCanceledDelegate(isCanceled);
			GCHandle handle = GCHandle.Alloc(this);
			Module1.execute_Optimizer(this.optimizer, GCHandle.ToIntPtr(handle).ToPointer(), this.progressDelegate, this.canceledDelegate);
			handle.Free();
			if (!this.IsCanceled)
			{
				saveRunTime();
				updateLastRunTime();
			}
		}

		public void updateLastRunTime()
		{
			// An empty or single-space partition letter gives nothing to key on, so LastRun falls
			// back to DateTime.MinValue. For serial S1 and letter C, the key ends in
			// \S1\Optimizer\C.
			if (device.PartitionLetter != "" && device.PartitionLetter != " ")
			{
				string key = "SOFTWARE\\Intel\\Intel SSD Toolbox";
				key += @"\" + device.SerialNumber;
				key += @"\" + "Optimizer";
				key += @"\" + device.PartitionLetter;
				base.LastRun = base.getLastRunInRegistry(key);
			}
			else
				base.LastRun = DateTime.MinValue;
		}

		public override void cancel()
		{
			base.IsCanceled = true;
		}

		public override unsafe void setForce([MarshalAs(UnmanagedType.U1)] bool force)
		{
			// Setting force after the native object is gone is a no-op.
			if (this.optimizer != null)
				Module1.setForce_Optimizer(this.optimizer, force);
		}

		private void saveRunTime()
		{
			if (device.PartitionLetter != "" && device.PartitionLetter != " ")
			{
				// The key is built as in updateLastRunTime, with the hive name at the front;
				// nothing is written when the partition letter is empty or a single space.
				string key = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Intel\\Intel SSD Toolbox";
				key += @"\" + device.SerialNumber;
				key += @"\" + "Optimizer";
				key += @"\" + device.PartitionLetter;
				base.setLastRunInRegistry(key);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private static unsafe bool isCanceled(void* callingClass)
		{
			Optimizer optimizer = (Optimizer)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			return optimizer.IsCanceled;
		}

		private static unsafe void progressCallback(void* callingClass, byte progress)
		{
			Optimizer optimizer = (Optimizer)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			optimizer.Progress = progress;
		}
	}
}
