namespace Interfaces
{
	/// <summary>
	/// A drive as the features name it.
	/// </summary>
	public abstract class IDevice
	{
		public abstract string SerialNumber { get; }

		/// <summary>
		/// The drive's partition letter, or a single space when it has no partition.
		/// </summary>
		public abstract string PartitionLetter { get; }
	}
}
