/*
 * Wraps a native delete/format object for one device. It runs through the inherited startWork with
 * doWork and the worker, which is null unless the constructor is asked to create one. doWork gives
 * native code a progress callback, a cancellation poll and a GCHandle to this instance as an
 * opaque pointer. The static callbacks turn that pointer back into the object to update Progress
 * or report IsCanceled. Dispose or the finalizer deletes the native object.
 */
using Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class SecureErase : Interfaces.ISecureErase, IDisposable
	{
		private bool isDisposed = false;

		private BackgroundWorker worker;
		private ProgressDelegate progressDelegate;
		private IsCanceledDelegate canceledDelegate;

		private Device device;
		private unsafe tdk.features.format.Delete* deleteFeature;

		/// <summary> 
		/// Initializes a new instance of the <see cref="SecureErase"/> class. 
		/// </summary>
		public unsafe SecureErase(Device device, [MarshalAs(UnmanagedType.U1)] bool createBackgroundWorker)
		{
			this.device = device;
			this.deleteFeature = Module1.fopen_Delete(this.device.getDevice());
			if (createBackgroundWorker == true)
				this.worker = createWorker(doWork);
		}

		~SecureErase()
		{
			Dispose(false);
		}

		/// <summary>
		/// device the secure erase completed on
		/// </summary>
		public override IDevice Device
		{
			// Returns the concrete Device this instance was built for, typed as IDevice.
			get
			{
				return this.device;
			}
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
			Module1.delete(this.deleteFeature);
			this.deleteFeature = null;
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
			this.canceledDelegate = new IsCanceledDelegate(isCanceled);
			// The handle must stay allocated for the whole native call because both callbacks
			// dereference it. The delegate fields keep the callbacks referenced meanwhile.
			GCHandle handle = GCHandle.Alloc(this);
			Module1.execute_Delete(this.deleteFeature, GCHandle.ToIntPtr(handle).ToPointer(), this.progressDelegate, this.canceledDelegate);
			handle.Free();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private static unsafe bool isCanceled(void* callingClass)
		{
			// Native code calls this to poll; the answer is whatever cancel last set, read without
			// a lock.
			SecureErase secureErase = (SecureErase)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			return secureErase.IsCanceled;
		}

		private static unsafe void progressCallback(void* callingClass, byte progress)
		{
			SecureErase secureErase = (SecureErase)GCHandle.FromIntPtr(new IntPtr(callingClass)).Target;
			secureErase.Progress = progress;
		}
	}
}
