// Stand-in for the native TDK library and the drive (see README): the library's functions,
// named <verb>_<NativeClass> as the managed layer calls them. Drives are files (see Drive).
using CrtImplementationDetails;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using tdk.core;
using tdk.features.firmware_update;
using tdk.features.force_flush;
using tdk.features.format;
using tdk.features.health_metrics;
using tdk.features.health_scan;
using tdk.features.identify;
using tdk.features.nvme_features;
using tdk.features.optimizer;
using tdk.features.smart;
using tdk.features.standby_immediate;
using tdk.features.system_tuner;
using tdk.features.telemetry;

internal static unsafe class Module1
{
	private const string BundledFirmware = "1.1.0";
	private const string SettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\TDK\SystemTuner";

	/// <summary>
	/// The drives opened in this process; a native object names its drive by index here.
	/// </summary>
	private static readonly List<Drive> drives = new List<Drive>();

	/// <summary>
	/// Native statics are cleaned up at unload or exit through ModuleUninitializer.
	/// </summary>
	static Module1()
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(new EventHandler(closeDrives));
	}

	private static void closeDrives(object sender, EventArgs e)
	{
		lock (drives)
		{
			foreach (Drive drive in drives)
				drive.Media.Dispose();
		}
	}

	private static T* alloc<T>(T value) where T : unmanaged
	{
		T* pointer = (T*)Marshal.AllocHGlobal(sizeof(T));
		*pointer = value;
		return pointer;
	}

	/// <summary>
	/// Frees any native object; a null pointer is ignored.
	/// </summary>
	public static void delete(void* pointer)
	{
		Marshal.FreeHGlobal(new IntPtr(pointer));
	}

	private static Drive drive(int index)
	{
		lock (drives)
		{
			return drives[index];
		}
	}

	/// <summary>
	/// Opens the drive file at path; the same path opened again is the same drive, powered up once more.
	/// </summary>
	public static Device* fopen_Device(string path)
	{
		path = Path.GetFullPath(path);
		lock (drives)
		{
			int index = drives.FindIndex(d => d.Path == path);
			if (index < 0)
			{
				drives.Add(new Drive(path, (char)('C' + drives.Count(d => d.PartitionLetter != ' '))));
				index = drives.Count - 1;
			}
			drives[index].PowerCycles++;
			return alloc(new Device { drive = index });
		}
	}

	public static string serialNumber_Device(Device* device)
	{
		return drive(device->drive).SerialNumber;
	}

	public static sbyte partitionLetter_Device(Device* device)
	{
		return drive(device->drive).PartitionLetter;
	}

	private static Payload* payload(byte[] bytes)
	{
		Payload* payload = (Payload*)Marshal.AllocHGlobal(sizeof(Payload) + bytes.Length);
		payload->data = (byte*)(payload + 1);
		payload->length = (uint)bytes.Length;
		Marshal.Copy(bytes, 0, new IntPtr(payload->data), bytes.Length);
		return payload;
	}

	public static byte* data_Payload(Payload* payload)
	{
		return payload == null ? null : payload->data;
	}

	public static uint length_Payload(Payload* payload)
	{
		return payload == null ? 0 : payload->length;
	}

	/// <summary>
	/// Runs chunk over the media piece by piece, polling cancel before each piece and reporting
	/// progress after it; false when canceled or when a piece fails.
	/// </summary>
	private static bool walk(Drive drive, void* callingClass, ProgressDelegate progress, IsCanceledDelegate isCanceled, Func<long, byte[], int, bool> chunk)
	{
		long length = drive.Media.Length;
		byte[] buffer = new byte[Drive.ChunkSize];
		for (long offset = 0; offset < length; offset += Drive.ChunkSize)
		{
			int count = (int)Math.Min(Drive.ChunkSize, length - offset);
			if (isCanceled(callingClass) || !chunk(offset, buffer, count))
				return false;
			progress(callingClass, (byte)((offset + count) * 100 / length));
		}
		return true;
	}

	/// <summary>
	/// The drive is rated for a hundred writes of its whole media, each one percent of its life.
	/// </summary>
	private static byte percentageUsed(Drive drive)
	{
		return (byte)Math.Min(255, drive.BytesWritten / (ulong)drive.Media.Length);
	}

	public static Identify* fopen_Identify(Device* device)
	{
		return alloc(new Identify { drive = device->drive });
	}

	/// <summary>
	/// The identify-controller page: serial number, model and firmware revision at their NVMe offsets.
	/// </summary>
	public static Payload* identifyController_Identify(Identify* identify)
	{
		Drive drive = Module1.drive(identify->drive);
		byte[] page = new byte[4096];
		Encoding.ASCII.GetBytes(drive.SerialNumber.PadRight(20).Substring(0, 20), 0, 20, page, 4);
		Encoding.ASCII.GetBytes("TDK STAND-IN DRIVE".PadRight(40), 0, 40, page, 24);
		Encoding.ASCII.GetBytes(drive.Firmware.PadRight(8), 0, 8, page, 64);
		return payload(page);
	}

	/// <summary>
	/// Size and capacity in blocks, and the blocks in use: those that are not all zero.
	/// </summary>
	public static Namespace identifyNamespace_Identify(Identify* identify)
	{
		Drive drive = Module1.drive(identify->drive);
		byte[] block = new byte[Drive.BlockSize];
		ulong blocks = (ulong)drive.Media.Length / Drive.BlockSize;
		ulong used = 0;
		lock (drive.Media)
		{
			drive.Media.Position = 0;
			for (ulong i = 0; i < blocks && drive.Media.Read(block, 0, Drive.BlockSize) == Drive.BlockSize; i++)
				used += block.Any(b => b != 0) ? 1UL : 0UL;
		}
		return new Namespace { size = blocks, capacity = blocks, utilization = used };
	}

	public static SMART* fopen_SMART(Device* device)
	{
		return alloc(new SMART { drive = device->drive });
	}

	/// <summary>
	/// The SMART / health log from the drive's counters; data units are thousands of blocks, rounded up.
	/// </summary>
	public static HealthLog healthLog_SMART(SMART* smart)
	{
		Drive drive = Module1.drive(smart->drive);
		return new HealthLog
		{
			percentageUsed = percentageUsed(drive),
			dataUnitsRead = (drive.BytesRead + 511999) / 512000,
			dataUnitsWritten = (drive.BytesWritten + 511999) / 512000,
			hostReadCommands = drive.ReadCommands,
			hostWriteCommands = drive.WriteCommands,
			powerCycles = drive.PowerCycles,
		};
	}

	public static HealthMetrics* fopen_HealthMetrics(Device* device)
	{
		return alloc(new HealthMetrics { drive = device->drive });
	}

	public static byte lifeRemaining_HealthMetrics(HealthMetrics* healthMetrics)
	{
		return (byte)Math.Max(0, 100 - percentageUsed(drive(healthMetrics->drive)));
	}

	public static bool isHealthy_HealthMetrics(HealthMetrics* healthMetrics)
	{
		return percentageUsed(drive(healthMetrics->drive)) < 100;
	}

	public static Telemetry* fopen_Telemetry(Device* device)
	{
		return alloc(new Telemetry { drive = device->drive });
	}

	public static Payload* log_Telemetry(Telemetry* telemetry)
	{
		Drive drive = Module1.drive(telemetry->drive);
		return payload(Encoding.ASCII.GetBytes(string.Format(
			"serial={0}\nfirmware={1}\npowerState={2}\nbytesRead={3}\nbytesWritten={4}\nflushes={5}\npowerCycles={6}\n",
			drive.SerialNumber, drive.Firmware, drive.Standby ? "standby" : "active", drive.BytesRead, drive.BytesWritten, drive.Flushes, drive.PowerCycles)));
	}

	public static ReadScan* fopen_ReadScan(Device* device)
	{
		return alloc(new ReadScan { drive = device->drive });
	}

	public static bool canEnable_ReadScan(ReadScan* readScan)
	{
		return true;
	}

	public static bool execute_ReadScan(ReadScan* readScan, void* callingClass, ProgressDelegate progress, IsCanceledDelegate isCanceled)
	{
		Drive drive = Module1.drive(readScan->drive);
		return walk(drive, callingClass, progress, isCanceled, (offset, buffer, count) => drive.read(offset, buffer, count) == count);
	}

	public static DataIntegrityScan* fopen_DataIntegrityScan(Device* device)
	{
		return alloc(new DataIntegrityScan { drive = device->drive });
	}

	/// <summary>
	/// The scan writes over the media, so it runs only on a drive without a partition.
	/// </summary>
	public static bool canEnable_DataIntegrityScan(DataIntegrityScan* dataIntegrityScan)
	{
		return drive(dataIntegrityScan->drive).PartitionLetter == ' ';
	}

	/// <summary>
	/// Writes a pattern over each piece, reads it back, compares, and restores what was there.
	/// </summary>
	public static bool execute_DataIntegrityScan(DataIntegrityScan* dataIntegrityScan, void* callingClass, ProgressDelegate progress, IsCanceledDelegate isCanceled)
	{
		Drive drive = Module1.drive(dataIntegrityScan->drive);
		return walk(drive, callingClass, progress, isCanceled, (offset, buffer, count) =>
		{
			byte[] pattern = Enumerable.Repeat((byte)0xA5, count).ToArray();
			byte[] readBack = new byte[count];
			drive.read(offset, buffer, count);
			drive.write(offset, pattern, count);
			drive.read(offset, readBack, count);
			drive.write(offset, buffer, count);
			return readBack.SequenceEqual(pattern);
		});
	}

	public static Delete* fopen_Delete(Device* device)
	{
		return alloc(new Delete { drive = device->drive });
	}

	public static bool execute_Delete(Delete* deleteFeature, void* callingClass, ProgressDelegate progress, IsCanceledDelegate isCanceled)
	{
		Drive drive = Module1.drive(deleteFeature->drive);
		return walk(drive, callingClass, progress, isCanceled, (offset, buffer, count) =>
		{
			drive.write(offset, new byte[count], count);
			return true;
		});
	}

	public static FirmwareUpdate* fopen_FirmwareUpdate(Device* device)
	{
		return alloc(new FirmwareUpdate { drive = device->drive });
	}

	public static string currentRevision_FirmwareUpdate(FirmwareUpdate* firmwareUpdate)
	{
		return drive(firmwareUpdate->drive).Firmware;
	}

	/// <summary>
	/// The revision the library carries for the drive.
	/// </summary>
	public static string availableRevision_FirmwareUpdate(FirmwareUpdate* firmwareUpdate)
	{
		return BundledFirmware;
	}

	public static bool isUpdateAvailable_FirmwareUpdate(FirmwareUpdate* firmwareUpdate)
	{
		return string.CompareOrdinal(drive(firmwareUpdate->drive).Firmware, BundledFirmware) < 0;
	}

	public static void execute_FirmwareUpdate(FirmwareUpdate* firmwareUpdate, void* callingClass, ProgressDelegate progress)
	{
		for (int percent = 0; percent < 100; percent += 25)
			progress(callingClass, (byte)percent);
		drive(firmwareUpdate->drive).Firmware = BundledFirmware;
		progress(callingClass, 100);
	}

	public static Optimizer* fopen_Optimizer(Device* device)
	{
		return alloc(new Optimizer { drive = device->drive });
	}

	public static void setForce_Optimizer(Optimizer* optimizer, bool force)
	{
		optimizer->force = force;
	}

	/// <summary>
	/// TRIM walks the media; without force it refuses a drive that has no partition.
	/// </summary>
	public static bool execute_Optimizer(Optimizer* optimizer, void* callingClass, ProgressDelegate progress, IsCanceledDelegate isCanceled)
	{
		Drive drive = Module1.drive(optimizer->drive);
		if (!optimizer->force && drive.PartitionLetter == ' ')
			return false;
		return walk(drive, callingClass, progress, isCanceled, (offset, buffer, count) => true);
	}

	public static ForceFlush* fopen_ForceFlush(Device* device)
	{
		return alloc(new ForceFlush { drive = device->drive });
	}

	public static void execute_ForceFlush(ForceFlush* forceFlush)
	{
		Drive drive = Module1.drive(forceFlush->drive);
		lock (drive.Media)
		{
			drive.Media.Flush(true);
			drive.Flushes++;
		}
	}

	public static StandbyImmediate* fopen_StandbyImmediate(Device* device)
	{
		return alloc(new StandbyImmediate { drive = device->drive });
	}

	/// <summary>
	/// The drive stays in standby until its next media access.
	/// </summary>
	public static void execute_StandbyImmediate(StandbyImmediate* standbyImmediate)
	{
		drive(standbyImmediate->drive).Standby = true;
	}

	public static LEDActivity* fopen_LEDActivity(Device* device)
	{
		return alloc(new LEDActivity { drive = device->drive });
	}

	public static byte color_LEDActivity(LEDActivity* led)
	{
		return drive(led->drive).LedColor;
	}

	public static void setColor_LEDActivity(LEDActivity* led, byte color)
	{
		drive(led->drive).LedColor = color;
	}

	/// <summary>
	/// A setting is a DWORD value under SettingsKey; one never written reads as 1, the system's default.
	/// </summary>
	private static bool isOptimal(string setting, int optimal)
	{
		return (int)(Registry.GetValue(SettingsKey, setting, null) ?? 1) == optimal;
	}

	private static void optimize(string setting, int optimal)
	{
		Registry.SetValue(SettingsKey, setting, optimal, RegistryValueKind.DWord);
	}

	public static ConfigDefrag* fopen_ConfigDefrag()
	{
		return alloc(new ConfigDefrag { optimal = 0 });
	}

	public static bool isOptimal_ConfigDefrag(ConfigDefrag* config)
	{
		return isOptimal("Defrag", config->optimal);
	}

	public static void optimize_ConfigDefrag(ConfigDefrag* config)
	{
		optimize("Defrag", config->optimal);
	}

	public static ConfigRSTCache* fopen_ConfigRSTCache()
	{
		return alloc(new ConfigRSTCache { optimal = 1 });
	}

	public static bool isOptimal_ConfigRSTCache(ConfigRSTCache* config)
	{
		return isOptimal("RSTCache", config->optimal);
	}

	public static void optimize_ConfigRSTCache(ConfigRSTCache* config)
	{
		optimize("RSTCache", config->optimal);
	}

	public static ConfigReadyBoost* fopen_ConfigReadyBoost()
	{
		return alloc(new ConfigReadyBoost { optimal = 0 });
	}

	public static bool isOptimal_ConfigReadyBoost(ConfigReadyBoost* config)
	{
		return isOptimal("ReadyBoost", config->optimal);
	}

	public static void optimize_ConfigReadyBoost(ConfigReadyBoost* config)
	{
		optimize("ReadyBoost", config->optimal);
	}

	public static ConfigSuperFetch* fopen_ConfigSuperFetch()
	{
		return alloc(new ConfigSuperFetch { optimal = 0 });
	}

	public static bool isOptimal_ConfigSuperFetch(ConfigSuperFetch* config)
	{
		return isOptimal("SuperFetch", config->optimal);
	}

	public static void optimize_ConfigSuperFetch(ConfigSuperFetch* config)
	{
		optimize("SuperFetch", config->optimal);
	}

	/// <summary>
	/// Link power management saves power on a portable PC and costs speed on a desktop.
	/// </summary>
	public static ConfigDIPM* fopen_ConfigDIPM(bool isPortable)
	{
		return alloc(new ConfigDIPM { optimal = isPortable ? 1 : 0 });
	}

	public static bool isOptimal_ConfigDIPM(ConfigDIPM* config)
	{
		return isOptimal("DIPM", config->optimal);
	}

	public static void optimize_ConfigDIPM(ConfigDIPM* config)
	{
		optimize("DIPM", config->optimal);
	}
}
