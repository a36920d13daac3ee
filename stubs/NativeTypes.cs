// Stand-in for the native TDK library and the drive (see README): the native types, declared
// together as the library's headers declare them. A feature object holds the index of its drive.

namespace tdk.core
{
	public struct Device
	{
		public int drive;
	}

	public unsafe struct Payload
	{
		public byte* data;
		public uint length;
	}
}

namespace tdk.features.identify
{
	public struct Identify
	{
		public int drive;
	}

	public struct Namespace
	{
		public ulong size;
		public ulong capacity;
		public ulong utilization;
	}
}

namespace tdk.features.smart
{
	public struct SMART
	{
		public int drive;
	}

	public struct HealthLog
	{
		public byte percentageUsed;
		public ulong dataUnitsRead;
		public ulong dataUnitsWritten;
		public ulong hostReadCommands;
		public ulong hostWriteCommands;
		public ulong powerCycles;
	}
}

namespace tdk.features.health_metrics
{
	public struct HealthMetrics
	{
		public int drive;
	}
}

namespace tdk.features.telemetry
{
	public struct Telemetry
	{
		public int drive;
	}
}

namespace tdk.features.health_scan
{
	public struct ReadScan
	{
		public int drive;
	}

	public struct DataIntegrityScan
	{
		public int drive;
	}
}

namespace tdk.features.format
{
	public struct Delete
	{
		public int drive;
	}
}

namespace tdk.features.firmware_update
{
	public struct FirmwareUpdate
	{
		public int drive;
	}
}

namespace tdk.features.optimizer
{
	public struct Optimizer
	{
		public int drive;
		public bool force;
	}
}

namespace tdk.features.force_flush
{
	public struct ForceFlush
	{
		public int drive;
	}
}

namespace tdk.features.standby_immediate
{
	public struct StandbyImmediate
	{
		public int drive;
	}
}

namespace tdk.features.nvme_features
{
	public struct LEDActivity
	{
		public int drive;
	}
}

namespace tdk.features.system_tuner
{
	public struct ConfigDefrag
	{
		public int optimal;
	}

	public struct ConfigRSTCache
	{
		public int optimal;
	}

	public struct ConfigReadyBoost
	{
		public int optimal;
	}

	public struct ConfigSuperFetch
	{
		public int optimal;
	}

	public struct ConfigDIPM
	{
		public int optimal;
	}
}
