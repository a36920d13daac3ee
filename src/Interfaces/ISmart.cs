namespace Interfaces
{
	/// <summary>
	/// Base of the SMART feature.
	/// </summary>
	public abstract class ISmart : IFeature
	{
	}
}
