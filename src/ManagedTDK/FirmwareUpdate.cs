using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class FirmwareUpdate : Interfaces.IFirmwareUpdate, IDisposable
	{
		/// <summary>
		/// Set once the managed dispose path has run, so a repeated Dispose is a no-op.
		/// </summary>
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private ProgressDelegate progressDelegate;

		private Device device;
		private unsafe tdk.features.firmware_update.FirmwareUpdate* firmwareUpdate;

		/// <summary> 
		/// Initializes a new instance of the <see cref="FirmwareUpdate"/> class. 
		/// </summary>
		/// <param name="device">Device that will have the feature initialized.</param>
		/// <param name="createBackgroundWorker">Controls whether the class does the work asynchronously. True enables asynchronous behavior. False does not.</param>
		public unsafe FirmwareUpdate(Device device, [MarshalAs(UnmanagedType.U1)] bool createBackgroundWorker)
		{
			// The native feature object is opened from the device's native handle at construction,
			// so the device must already be open.
			this.isDisposed = false;
			this.device = device;
			this.firmwareUpdate = Module1.fopen_FirmwareUpdate(this.device.getDevice());
			updateProperties();

			// Without a background worker the worker field stays null, and every use of it must
			// allow for that.
			if (createBackgroundWorker == true)
			{
				//asynchronous mode
				this.worker = new BackgroundWorker();
				this.worker.DoWork += new DoWorkEventHandler(doWork);
				this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(runWorkerCompleted);
			}
		}

		~FirmwareUpdate()
		{
			Dispose(false);
		}

		/// <summary>
		/// The firmware revision on the drive.
		/// </summary>
		public string CurrentFirmware { get; private set; }

		/// <summary>
		/// The firmware revision the drive can be updated to.
		/// </summary>
		public string AvailableFirmware { get; private set; }

		public bool UpdateAvailable { get; private set; }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public sealed override void Dispose()
		{
			// Managed disposal already frees the native feature, so finalization is suppressed
			// afterwards to avoid a second release.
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
			// Only the first managed Dispose frees anything; later calls return at once.
			if (!this.isDisposed)
			{
				worker?.Dispose();

				DisposeUnmanagedResources();
				this.isDisposed = true;
			}
		}

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.firmwareUpdate);
			this.firmwareUpdate = null;
		}

		/// <summary>
		/// Reads the drive's firmware state into the properties.
		/// </summary>
		private unsafe void updateProperties()
		{
			this.CurrentFirmware = Module1.currentRevision_FirmwareUpdate(this.firmwareUpdate);
			this.AvailableFirmware = Module1.availableRevision_FirmwareUpdate(this.firmwareUpdate);
			this.UpdateAvailable = Module1.isUpdateAvailable_FirmwareUpdate(this.firmwareUpdate);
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

		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			this.progressDelegate = new ProgressDelegate(progressCallback);
			GCHandle handle = GCHandle.Alloc(this);
			Module1.execute_FirmwareUpdate(this.firmwareUpdate, GCHandle.ToIntPtr(handle).ToPointer(), this.progressDelegate);
			handle.Free();
			updateProperties();
		}

		/// <summary>
		/// callingClass must be a GCHandle to a FirmwareUpdate, or the cast throws
		/// InvalidCastException.
		/// </summary>
		private static unsafe void progressCallback(void* callingClass, byte progress)
		{
			FirmwareUpdate firmwareUpdate = (FirmwareUpdate)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			firmwareUpdate.Progress = progress;
		}
	}
}
