namespace Interfaces
{
	/// <summary>
	/// Base of the diagnostic scan: a read scan, then a data-integrity scan, each with its own state.
	/// </summary>
	public abstract class IDiagnosticScan : IFeature
	{
		public bool ReadScanIsCanceled { get; protected set; }

		public bool ReadScanIsComplete { get; protected set; }

		public bool ReadScanIsRunning { get; protected set; }

		/// <summary>
		/// Whether the read scan read every block.
		/// </summary>
		public bool ReadScanPassed { get; protected set; }

		public bool DataIntegrityScanIsCanceled { get; protected set; }

		public bool DataIntegrityScanIsComplete { get; protected set; }

		public bool DataIntegrityScanIsRunning { get; protected set; }

		/// <summary>
		/// Whether every block read back what was written to it.
		/// </summary>
		public bool DataIntegrityScanPassed { get; protected set; }

		public abstract int ReadScanProgress { get; protected set; }

		public abstract int DataIntegrityScanProgress { get; protected set; }

		public abstract bool ReadScanCanEnable { get; }

		public abstract bool DataIntegrityScanCanEnable { get; }
	}
}
