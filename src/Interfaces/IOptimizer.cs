using Microsoft.Win32;
using System;
using System.Globalization;

namespace Interfaces
{
	/// <summary>
	/// Base of the TRIM optimizer; the time of its last run is kept in the registry.
	/// </summary>
	public abstract class IOptimizer : IFeature
	{
		private const string LastRunValue = "LastRun";

		/// <summary>
		/// When the optimizer last ran on the drive's partition, or DateTime.MinValue.
		/// </summary>
		public DateTime LastRun { get; protected set; }

		public abstract void setForce(bool force);

		/// <summary>
		/// Reads the recorded time under a key below HKEY_LOCAL_MACHINE, given without the hive.
		/// </summary>
		protected DateTime getLastRunInRegistry(string key)
		{
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key))
			{
				string value = registryKey?.GetValue(LastRunValue) as string;
				if (value == null)
					return DateTime.MinValue;
				return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
		}

		/// <summary>
		/// Records the current time under a full key, hive included.
		/// </summary>
		protected void setLastRunInRegistry(string key)
		{
			Registry.SetValue(key, LastRunValue, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
		}
	}
}
