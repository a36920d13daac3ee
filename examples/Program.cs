using Interfaces;
using ManagedTDK;
using System;

namespace Example
{
	/// <summary>
	/// Opens the drive file named on the command line and prints what it reports.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			Device device = new Device(args[0]);
			Console.WriteLine("Serial number: " + device.SerialNumber);
			Console.WriteLine("Partition letter: '" + device.PartitionLetter + "'");

			Identify identify = new Identify(device, false);
			identify.execute();
			Console.WriteLine("Identify data: " + identify.getData().Length + " bytes");

			Smart smart = new Smart(device, false);
			smart.execute();
			foreach (DeviceInformationItem item in smart.Attributes)
				Console.WriteLine(item.Name + ": " + item.Value);
		}
	}
}
