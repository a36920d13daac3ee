using Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	/// <summary>
	/// Identify class. Manages identification of interface devices.
	/// </summary>
	public partial class Identify : Interfaces.IIdentify, IDisposable
	{
		/// <summary>
		/// Keeps repeated Dispose calls from releasing the native identify object twice.
		/// </summary>
		private bool isDisposed = false;
		private BackgroundWorker worker;
		private Device device;
		private unsafe tdk.features.identify.Identify* identify;
		private List<DeviceInformationItem> namespaceIdItems;
		private unsafe tdk.core.Payload* data;

		/// <summary> 
		/// Initializes a new instance of the <see cref="Identify"/> class. 
		/// </summary>
		public unsafe Identify(Device device, [MarshalAs(UnmanagedType.U1)] bool createBackgroundWorker)
		{
			this.device = device;
			this.identify = Module1.fopen_Identify(this.device.getDevice());
			if (createBackgroundWorker == true)
				this.worker = createWorker(doWork);
		}

		~Identify()
		{
			Dispose(false);
		}

		/// <summary>
		/// The namespace's size, capacity and blocks in use, as of the last run.
		/// </summary>
		public IReadOnlyList<DeviceInformationItem> NamespaceIdItems
		{
			get { return this.namespaceIdItems?.AsReadOnly(); }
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
			{
				// Dispose managed resources
				DisposeManagedResources();
			}
			else
			{// Dispose of unmanaged resources
				DisposeUnmanagedResources();
			}
		}
		private void DisposeManagedResources()
		{
			if (!this.isDisposed)
			{
				worker?.Dispose();

				DisposeUnmanagedResources();

				isDisposed = true;
			}
		}

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.data);
			this.data = null;
			Module1.delete(this.identify);
			this.identify = null;
		}

		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			Module1.delete(this.data);
			this.data = Module1.identifyController_Identify(this.identify);
			tdk.features.identify.Namespace identifyNamespace = Module1.identifyNamespace_Identify(this.identify);
			this.namespaceIdItems = new List<DeviceInformationItem>
			{
				new DeviceInformationItem("Size", identifyNamespace.size.ToString()),
				new DeviceInformationItem("Capacity", identifyNamespace.capacity.ToString()),
				new DeviceInformationItem("Utilization", identifyNamespace.utilization.ToString()),
			};
		}

		/// <summary>
		/// starts the feature
		/// </summary>
		public override void execute()
		{
			// With no worker, the work runs synchronously on the caller's thread, and the running
			// flags and OnStarted are skipped.
			if (worker != null)
			{
				if (worker.IsBusy != true)
				{
					this.IsCanceled = false;
					this.IsComplete = false;
					this.IsRunning = true;
					OnStarted();
					worker.RunWorkerAsync();
				}
			}
			else
				doWork(null, null);
		}

		public override void cancel()
		{
			this.IsCanceled = true;
		}

		/// <summary>
		/// Returns a managed copy of the payload, or null when the payload has no data pointer.
		/// </summary>
		public unsafe byte[] getData()
		{
			byte[] buffer = null;
			// The length is read as a uint and cast to int for Marshal.Copy, so a length above
			// int.MaxValue would overflow the cast.
			byte* voidData = Module1.data_Payload(data);
			uint length = Module1.length_Payload(data);
			if (voidData != null)
			{
				buffer = new byte[length];
				Marshal.Copy(new IntPtr(voidData), buffer, 0, (int)length);
			}
			return buffer;
		}
	}
}
