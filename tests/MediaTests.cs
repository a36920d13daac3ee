/*
 * Runs the diagnostic scan and the secure erase against drive image files from TestDrive, each
 * with its own serial so no two tests share a file. Each test either reads the file's bytes before
 * and after to show what the feature left behind, or cancels from the Started event and checks
 * which parts never ran.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ManagedTDK.Tests
{
	public class MediaTests
	{
		[Fact]
		public void DiagnosticScanRunsBothScansAndLeavesTheData()
		{
			string path = TestDrive.Create("DIAG1", false);
			byte[] before = File.ReadAllBytes(path);
			DiagnosticScan scan = new DiagnosticScan(new Device(path));
			scan.execute();
			TestDrive.Wait(scan);

			Assert.Equal(100, scan.ReadScanProgress);
			Assert.True(scan.ReadScanIsComplete && scan.ReadScanPassed);
			Assert.Equal(100, scan.DataIntegrityScanProgress);
			Assert.True(scan.DataIntegrityScanIsComplete && scan.DataIntegrityScanPassed);
			// Both scans must leave every byte as Create wrote it.
			Assert.Equal(before, File.ReadAllBytes(path));
		}

		[Fact]
		public void CanceledDiagnosticScanStopsTheRunningScanAndStartsNoOther()
		{
			DiagnosticScan scan = new DiagnosticScan(new Device(TestDrive.Create("DIAG2", false)));
			// Cancelling in Started stops the read scan before it can finish.
			scan.Started += (sender, e) => scan.cancel();
			scan.execute();
			TestDrive.Wait(scan);

			Assert.True(scan.IsCanceled && scan.ReadScanIsCanceled);
			// The integrity scan is neither complete nor canceled, because it was never started.
			Assert.False(scan.ReadScanIsComplete || scan.DataIntegrityScanIsComplete || scan.DataIntegrityScanIsCanceled);
			Assert.Equal(0, scan.DataIntegrityScanProgress);
		}

		[Fact]
		public void SecureEraseZerosTheMedia()
		{
			string path = TestDrive.Create("ERASE1", false);
			SecureErase erase = new SecureErase(new Device(path), false);
			erase.execute();

			Assert.Equal(100, erase.Progress);
			// The serial is still reported after every byte of the media is zeroed.
			Assert.Equal("ERASE1", erase.Device.SerialNumber);
			// Create filled the file with random bytes, so an all-zero file shows the erase
			// reached all of it.
			Assert.True(File.ReadAllBytes(path).All(b => b == 0));
		}

		[Fact]
		public void CanceledSecureEraseLeavesTheData()
		{
			string path = TestDrive.Create("ERASE2", false);
			byte[] before = File.ReadAllBytes(path);
			SecureErase erase = new SecureErase(new Device(path), true);
			// The cancel comes from Started, and the check below expects no byte to have changed.
			erase.Started += (sender, e) => erase.cancel();
			erase.execute();
			TestDrive.Wait(erase);

			Assert.True(erase.IsCanceled);
			Assert.Equal(before, File.ReadAllBytes(path));
		}
	}
}
