namespace Interfaces
{
	/// <summary>
	/// One tunable system setting: its name, and whether it is already optimal.
	/// </summary>
	public class SystemTunerItem
	{
		public SystemTunerItem(string name, bool isOptimal)
		{
			this.Name = name;
			this.IsOptimal = isOptimal;
		}

		public string Name { get; }

		public bool IsOptimal { get; }
	}
}
