namespace Interfaces
{
	/// <summary>
	/// Base of the firmware update feature.
	/// </summary>
	public abstract class IFirmwareUpdate : IFeature
	{
	}
}
