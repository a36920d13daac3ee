namespace Interfaces
{
	/// <summary>
	/// Base of the identify feature.
	/// </summary>
	public abstract class IIdentify : IFeature
	{
	}
}
