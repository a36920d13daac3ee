// Stand-in for the native TDK library and the drive (see README): a drive is a file, and its
// bytes are the media.
using System.IO;

namespace tdk.core
{
	/// <summary>
	/// The drive: a file as its media, and what a drive keeps for the process (firmware, LED,
	/// power state and the counters its logs report).
	/// </summary>
	internal class Drive
	{
		internal const int BlockSize = 512;
		internal const int ChunkSize = 64 * 1024;

		internal readonly string Path;
		internal readonly FileStream Media;
		internal readonly sbyte PartitionLetter;
		internal string Firmware = "1.0.0";
		internal byte LedColor;
		internal bool Standby;
		internal ulong BytesRead;
		internal ulong BytesWritten;
		internal ulong ReadCommands;
		internal ulong WriteCommands;
		internal ulong PowerCycles;
		internal ulong Flushes;

		/// <summary>
		/// Opens the file unbuffered; the drive has a partition, lettered nextLetter, when its
		/// first sector ends with 0x55 0xAA.
		/// </summary>
		internal Drive(string path, char nextLetter)
		{
			this.Path = path;
			this.Media = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			byte[] sector = new byte[BlockSize];
			bool partitioned = this.Media.Read(sector, 0, BlockSize) == BlockSize && sector[510] == 0x55 && sector[511] == 0xAA;
			this.PartitionLetter = (sbyte)(partitioned ? nextLetter : ' ');
		}

		internal string SerialNumber
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(this.Path); }
		}

		/// <summary>
		/// A host read: it wakes the drive and is counted.
		/// </summary>
		internal int read(long offset, byte[] buffer, int count)
		{
			lock (this.Media)
			{
				this.Standby = false;
				this.ReadCommands++;
				this.Media.Position = offset;
				int read = this.Media.Read(buffer, 0, count);
				this.BytesRead += (ulong)read;
				return read;
			}
		}

		/// <summary>
		/// A host write: it wakes the drive and is counted.
		/// </summary>
		internal void write(long offset, byte[] buffer, int count)
		{
			lock (this.Media)
			{
				this.Standby = false;
				this.WriteCommands++;
				this.Media.Position = offset;
				this.Media.Write(buffer, 0, count);
				this.BytesWritten += (ulong)count;
			}
		}
	}
}
