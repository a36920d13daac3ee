/*
 * Runs each command feature on a drive file and checks what the drive reports afterwards: its
 * firmware revision, the optimizer's last run, its flush count and power state as telemetry shows
 * them, and its LED color. Each test opens a file of its own name, because Module1 keeps one Drive
 * per full path for the whole process, so counters and settings carry over between opens.
 */
using System;
using Xunit;

namespace ManagedTDK.Tests
{
	public class CommandTests
	{
		[Fact]
		public void FirmwareUpdateSetsTheAvailableRevision()
		{
			// Module1 starts every drive at 1.0.0 and carries 1.1.0, and the ordinal comparison
			// puts 1.0.0 first, so an update is available before execute.
			FirmwareUpdate update = new FirmwareUpdate(new Device(TestDrive.Create("FIRM1", false)), false);
			Assert.True(update.UpdateAvailable);
			Assert.NotEqual(update.AvailableFirmware, update.CurrentFirmware);

			update.execute();

			// Module1 reports 0, 25, 50 and 75 before it sets the revision and reports 100 last.
			Assert.Equal(100, update.Progress);
			Assert.Equal(update.AvailableFirmware, update.CurrentFirmware);
			Assert.False(update.UpdateAvailable);
		}

		[Fact]
		public void OptimizerRecordsItsRunForThePartition()
		{
			Device device = new Device(TestDrive.Create("OPT1", true));
			DateTime start = DateTime.Now;
			new Optimizer(device, false).execute();

			// A second Optimizer on the same device must see the time of the run above, so that
			// time has to outlive the first object.
			Assert.InRange(new Optimizer(device, false).LastRun, start, DateTime.Now);
		}

		[Fact]
		public void OptimizerNeedsForceAndRecordsNothingWithoutPartition()
		{
			Optimizer optimizer = new Optimizer(new Device(TestDrive.Create("OPT2", false)), false);
			optimizer.execute();
			// Without force, execute_Optimizer refuses a drive with no partition before the walk
			// starts, so no progress is reported.
			Assert.Equal(0, optimizer.Progress);

			optimizer.setForce(true);
			optimizer.execute();

			// A forced run walks the whole media and reaches 100.
			Assert.Equal(100, optimizer.Progress);
			Assert.Equal(DateTime.MinValue, optimizer.LastRun);
		}

		[Fact]
		public void PerformanceBoosterFlushesTheDrive()
		{
			Device device = new Device(TestDrive.Create("FLUSH1", false));
			new PerformanceBooster(device, false).execute();
			Telemetry telemetry = new Telemetry(device, false);
			telemetry.execute();

			Assert.Contains("flushes=1", telemetry.DataOutput);
		}

		[Fact]
		public void StandbyImmediateSendsTheDriveToStandby()
		{
			Device device = new Device(TestDrive.Create("STANDBY1", false));
			StandbyImmediate standby = new StandbyImmediate(device);
			standby.execute();
			Telemetry telemetry = new Telemetry(device, false);
			telemetry.execute();

			Assert.True(standby.IsComplete);
			// The telemetry log reads no media, so the drive stays in standby while the log is
			// taken.
			Assert.Contains("powerState=standby", telemetry.DataOutput);
		}

		[Fact]
		public void LEDColorIsSetOnTheDrive()
		{
			Device device = new Device(TestDrive.Create("LED1", false));
			LEDColor led = new LEDColor(device);
			led.Color = 3;
			led.execute();

			// The color is kept on the Drive, so a new LEDColor on the same device reads 3.
			Assert.Equal(3, new LEDColor(device).Color);
		}
	}
}
