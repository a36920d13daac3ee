/*
 * Checks what the information features read from a drive file: the serial and blocks in use from
 * identify, the SMART counters after an erase, the life remaining after one full write, and the
 * telemetry log.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ManagedTDK.Tests
{
	public class InformationTests
	{
		[Fact]
		public void IdentifyGivesTheSerialAndTheBlocksInUse()
		{
			string path = TestDrive.Create("IDENT1", false);
			// Zeroing the first half leaves 256 of the 512 blocks that are not all zero, and only
			// those count as in use.
			using (FileStream media = File.OpenWrite(path))
				media.Write(new byte[TestDrive.Length / 2], 0, TestDrive.Length / 2);
			Identify identify = new Identify(new Device(path), false);
			identify.execute();

			// The serial sits at offset 4, padded with spaces to 20 bytes.
			Assert.Equal("IDENT1", Encoding.ASCII.GetString(identify.getData(), 4, 20).TrimEnd());
			Assert.Equal(new[] { "512", "512", "256" }, identify.NamespaceIdItems.Select(item => item.Value));
		}

		[Fact]
		public void SmartFollowsWhatWasDoneToTheDrive()
		{
			string path = TestDrive.Create("SMART1", false);
			// Opening the same path twice powers the drive up twice.
			new Device(path);
			Device device = new Device(path);
			Smart smart = new Smart(device, false);
			new SecureErase(device, false).execute();
			smart.execute();

			Assert.Equal("2", smart.Attributes.Single(item => item.Name == "Power Cycles").Value);
			// The erase is the only write here. Four commands fit media of 256 KiB walked in 64
			// KiB pieces, one write per piece.
			Assert.Equal("4", smart.Attributes.Single(item => item.Name == "Host Write Commands").Value);
			// One full overwrite is one percent of the rated hundred.
			Assert.Equal("1", smart.Attributes.Single(item => item.Name == "Percentage Used").Value);
		}

		[Fact]
		public void HealthScanGivesLifeRemainingFromWhatWasWritten()
		{
			Device device = new Device(TestDrive.Create("HEALTH1", false));
			new SecureErase(device, false).execute();
			HealthScan scan = new HealthScan(device);
			scan.execute();
			TestDrive.Wait(scan);

			Assert.True(scan.IsHealthy);
			// 100 - 1 = 99, and a usage of 1 is below 100, so the drive is healthy.
			Assert.Equal(99, scan.LifeRemaining);
		}

		[Fact]
		public void TelemetryWritesItsLogToSaveFileOnlyWhenOneIsSet()
		{
			string file = Path.GetTempFileName();
			Telemetry telemetry = new Telemetry(new Device(TestDrive.Create("TELE1", false)), false);
			telemetry.execute();
			Assert.Contains("serial=TELE1", telemetry.DataOutput);

			telemetry.SaveFile = file;
			telemetry.execute();

			Assert.Equal(telemetry.DataOutput, File.ReadAllText(file));
		}
	}
}
