using System;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class LEDColor : Interfaces.IFeature, IDisposable
	{
		/// <summary>
		/// There is no worker here; the only resource released is the native LED object.
		/// </summary>
		private bool isDisposed = false;

		private Device device;
		private unsafe tdk.features.nvme_features.LEDActivity* led;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public sealed override void Dispose()
		{
			// The managed path also frees the native object, so the finalizer is suppressed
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
			// A repeated Dispose must not release the native LED object again.
			if (!this.isDisposed)
			{
				DisposeUnmanagedResources();
				this.isDisposed = true;
			}
		}
	}
}
