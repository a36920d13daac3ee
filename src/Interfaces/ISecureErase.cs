namespace Interfaces
{
	/// <summary>
	/// Base of the secure erase feature.
	/// </summary>
	public abstract class ISecureErase : IFeature
	{
		/// <summary>
		/// The drive that is erased.
		/// </summary>
		public abstract IDevice Device { get; }
	}
}
