/*
 * Checks how drive files are opened: the serial comes from the file name, letters from 'C' up go
 * in order of opening to drives whose first sector ends with 0x55 0xAA, and reopening a file gives
 * back its drive. It also checks that ModuleUninitializer runs its handlers in reverse order when
 * their AppDomain unloads.
 */
using CrtImplementationDetails;
using System;
using System.IO;
using Xunit;

namespace ManagedTDK.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void OpensDriveWithItsSerialAndPartitionLetter()
		{
			Device first = new Device(TestDrive.Create("DEVPART1", true));
			Device bare = new Device(TestDrive.Create("DEVBARE", false));
			Device second = new Device(TestDrive.Create("DEVPART2", true));

			Assert.Equal("DEVBARE", bare.SerialNumber);
			Assert.Equal(" ", bare.PartitionLetter);
			Assert.True(first.PartitionLetter[0] >= 'C');
			// A bare drive does not count toward letters, so the second partitioned drive gets the
			// letter after the first. Earlier tests may already hold letters, so the first is only
			// known to be at least 'C'.
			Assert.Equal(first.PartitionLetter[0] + 1, second.PartitionLetter[0]);
			Assert.Equal(first.PartitionLetter, new Device(Path.Combine(Path.GetTempPath(), "DEVPART1.img")).PartitionLetter);
		}

		[Fact]
		public void CleanupHandlersRunInReverseOrderWhenTheirDomainUnloads()
		{
			string log = Path.GetTempFileName();
			// The handlers run when this separate domain unloads, without ending the test process.
			AppDomain domain = AppDomain.CreateDomain("unload", null, AppDomain.CurrentDomain.SetupInformation);
			domain.SetData("log", log);
			domain.DoCallBack(RegisterHandlers);
			AppDomain.Unload(domain);

			Assert.Equal("second first ", File.ReadAllText(log));
		}

		private static void RegisterHandlers()
		{
			string log = (string)AppDomain.CurrentDomain.GetData("log");
			ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => File.AppendAllText(log, "first "));
			ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => File.AppendAllText(log, "second "));
		}
	}
}
