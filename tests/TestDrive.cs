using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManagedTDK.Tests
{
	/// <summary>
	/// Drive files for the tests, and a wait for a feature that runs on its worker.
	/// </summary>
	internal static class TestDrive
	{
		internal const int Length = 256 * 1024;

		/// <summary>
		/// A new drive file named serial.img of random bytes, with a partition when asked.
		/// </summary>
		internal static string Create(string serial, bool partition)
		{
			string path = Path.Combine(Path.GetTempPath(), serial + ".img");
			byte[] media = new byte[Length];
			new Random(1).NextBytes(media);
			if (partition)
			{
				media[510] = 0x55;
				media[511] = 0xAA;
			}
			File.WriteAllBytes(path, media);
			return path;
		}

		internal static void Wait(Interfaces.IFeature feature)
		{
			Assert.True(SpinWait.SpinUntil(() => feature.IsComplete, TimeSpan.FromSeconds(30)));
		}
	}
}
