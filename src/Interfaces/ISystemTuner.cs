using System.Collections.Generic;

namespace Interfaces
{
	/// <summary>
	/// Base of the system tuner: scan() finds which settings are optimal, execute() tunes the rest.
	/// </summary>
	public abstract class ISystemTuner : IFeature
	{
		/// <summary>
		/// The settings the last scan found.
		/// </summary>
		public List<SystemTunerItem> SystemTunerItems { get; protected set; }

		public abstract void scan();
	}
}
