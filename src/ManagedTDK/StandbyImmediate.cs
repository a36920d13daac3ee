using Interfaces;
using System;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class StandbyImmediate : Interfaces.IStandbyImmediate, IDisposable
	{
		/// <summary>
		/// Guards against freeing the native standby object twice.
		/// </summary>
		private bool isDisposed = false;

		private Device device;
		private unsafe tdk.features.standby_immediate.StandbyImmediate* standbyImmediate;

		/// <summary> 
		/// Initializes a new instance of the <see cref="StandbyImmediate"/> class. 
		/// </summary>
		public unsafe StandbyImmediate(Device device)
		{
			this.device = device;
			this.standbyImmediate = Module1.fopen_StandbyImmediate(this.device.getDevice());
		}

		~StandbyImmediate()
		{
			Dispose(false);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public sealed override void Dispose()
		{
			// The native object is already freed on this path, so the finalizer is suppressed.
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
				DisposeUnmanagedResources();
				this.isDisposed = true;
			}
		}

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.standbyImmediate);
			this.standbyImmediate = null;
		}

		/// <summary>
		/// Sends the drive to standby, on the caller's thread.
		/// </summary>
		public override unsafe void execute()
		{
			this.IsCanceled = false;
			this.IsComplete = false;
			this.IsRunning = true;
			OnStarted();
			Module1.execute_StandbyImmediate(this.standbyImmediate);
			this.IsRunning = false;
			this.IsComplete = true;
			OnStopped();
		}

		/// <summary>
		/// This only sets the flag; nothing here interrupts a standby command already sent.
		/// </summary>
		public override void cancel()
		{
			this.IsCanceled = true;
		}
	}
}
