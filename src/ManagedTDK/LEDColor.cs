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
		/// Initializes a new instance of the <see cref="LEDColor"/> class. 
		/// </summary>
		public unsafe LEDColor(Device device)
		{
			this.device = device;
			this.led = Module1.fopen_LEDActivity(this.device.getDevice());
			this.Color = Module1.color_LEDActivity(this.led);
		}

		~LEDColor()
		{
			Dispose(false);
		}

		/// <summary>
		/// The drive's LED colour: read on construction, set on the drive by execute().
		/// </summary>
		public byte Color { get; set; }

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

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.led);
			this.led = null;
		}

		public override unsafe void execute()
		{
			Module1.setColor_LEDActivity(this.led, this.Color);
		}

		public override void cancel()
		{
			this.IsCanceled = true;
		}
	}
}
