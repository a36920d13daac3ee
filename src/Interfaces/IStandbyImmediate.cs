namespace Interfaces
{
	/// <summary>
	/// Base of the standby immediate feature.
	/// </summary>
	public abstract class IStandbyImmediate : IFeature
	{
	}
}
