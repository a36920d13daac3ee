namespace Interfaces
{
	/// <summary>
	/// Base of the health scan feature.
	/// </summary>
	public abstract class IHealthScan : IFeature
	{
	}
}
