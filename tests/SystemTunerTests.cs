/*
 * Drives SystemTuner against values written under one registry key, then reads back which tuner
 * items are not optimal. NotOptimal scans with no devices and waits for completion. Both tests
 * write the same key, which works because parallel test runs are disabled for the assembly.
 */
using Interfaces;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace ManagedTDK.Tests
{
	public class SystemTunerTests
	{
		private const string SettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\TDK\SystemTuner";

		private static string[] NotOptimal(bool isPortable)
		{
			SystemTuner tuner = new SystemTuner(new List<IDevice>(), isPortable);
			tuner.scan();
			TestDrive.Wait(tuner);
			// Names of the items still not optimal, in the order SystemTunerItems lists them.
			return tuner.SystemTunerItems.Where(item => !item.IsOptimal).Select(item => item.Name).ToArray();
		}

		[Fact]
		public void ScanReportsTheSettingsThatAreNotOptimal()
		{
			Registry.SetValue(SettingsKey, "Defrag", 0);
			Registry.SetValue(SettingsKey, "RSTCache", 0);
			Registry.SetValue(SettingsKey, "ReadyBoost", 1);
			Registry.SetValue(SettingsKey, "SuperFetch", 0);
			Registry.SetValue(SettingsKey, "DIPM", 1);

			// Defrag 0 and SuperFetch 0 count as optimal, and RSTCache 0 and ReadyBoost 1 do not.
			// DIPM 1 is only reported when the system is not portable.
			Assert.Equal(new[] { "RST cache", "ReadyBoost", "DIPM" }, NotOptimal(false));
			Assert.Equal(new[] { "RST cache", "ReadyBoost" }, NotOptimal(true));

			// A setting that cannot be read fails the scan, which is then not complete.
			Registry.SetValue(SettingsKey, "SuperFetch", "0");
			SystemTuner tuner = new SystemTuner(new List<IDevice>(), false);
			tuner.scan();
			// A failed scan never sets IsComplete, so this waits on IsRunning instead of
			// TestDrive.Wait.
			bool stopped = SpinWait.SpinUntil(() => !tuner.IsRunning, TimeSpan.FromSeconds(30));
			// The integer is restored before asserting, so a failure leaves no string value for
			// later tests.
			Registry.SetValue(SettingsKey, "SuperFetch", 0);
			Assert.True(stopped);
			Assert.False(tuner.IsComplete);
		}

		[Fact]
		public void ExecuteTunesEverySetting()
		{
			// Defrag 1 differs from the value the scan test treats as optimal, so execute has a
			// setting to change.
			Registry.SetValue(SettingsKey, "Defrag", 1);
			Registry.SetValue(SettingsKey, "DIPM", 0);
			SystemTuner tuner = new SystemTuner(new List<IDevice>(), true);
			tuner.execute();
			TestDrive.Wait(tuner);

			Assert.Equal(5, tuner.SystemTunerItems.Count(item => item.IsOptimal));
			// A fresh scan reads the registry back and must agree with the tuned items.
			Assert.Empty(NotOptimal(true));
		}
	}
}
