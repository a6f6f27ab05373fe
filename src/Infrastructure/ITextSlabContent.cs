namespace Infrastructure
{
	/// <summary>
	/// What a text button or slab shows: its text and the hover under it.
	/// </summary>
	public interface ITextSlabContent : IIdentifiable
	{
		string TextSlabText { get; }
		string TextSlabHover { get; }
	}
}
