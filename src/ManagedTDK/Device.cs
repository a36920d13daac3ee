using System;

namespace ManagedTDK
{
	/// <summary>
	/// A drive opened through the native library; the features are opened on it.
	/// </summary>
	public class Device : Interfaces.IDevice, IDisposable
	{
		private unsafe tdk.core.Device* device;

		/// <summary>
		/// Opens the drive at the given path.
		/// </summary>
		public unsafe Device(string path)
		{
			this.device = Module1.fopen_Device(path);
		}

		~Device()
		{
			this.Dispose();
		}

		public override unsafe string SerialNumber
		{
			get { return Module1.serialNumber_Device(this.device); }
		}

		/// <summary>
		/// The native side gives a char, a space when the drive has no partition.
		/// </summary>
		public override unsafe string PartitionLetter
		{
			get { return ((char)Module1.partitionLetter_Device(this.device)).ToString(); }
		}

		/// <summary>
		/// The native drive that the features are opened on.
		/// </summary>
		public unsafe tdk.core.Device* getDevice()
		{
			return this.device;
		}

		public unsafe void Dispose()
		{
			Module1.delete(this.device);
			this.device = null;
			GC.SuppressFinalize(this);
		}
	}
}
