namespace Interfaces
{
	/// <summary>
	/// One piece of what a drive reports: a name and its value.
	/// </summary>
	public class DeviceInformationItem
	{
		public DeviceInformationItem(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		public string Name { get; }

		public string Value { get; }
	}
}
