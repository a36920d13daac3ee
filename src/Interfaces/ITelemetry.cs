namespace Interfaces
{
	/// <summary>
	/// Base of the telemetry feature.
	/// </summary>
	public abstract class ITelemetry : IFeature
	{
	}
}
