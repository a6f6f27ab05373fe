namespace RalsaNo
{
	/// <summary>
	/// Marks a display definition whose entities are shown as units, with a unit script on the
	/// prefab.
	/// </summary>
	public interface IUnitDisplayDefinition : IEntityDisplayDefinition
	{
	}
}
