namespace Interfaces
{
	/// <summary>
	/// Base of the performance booster (write cache flush) feature.
	/// </summary>
	public abstract class IPerformanceBooster : IFeature
	{
	}
}
