namespace Infrastructure
{
	/// <summary>
	/// Type lookups on a saved type id.
	/// </summary>
	public static class TypeIdExtensions
	{
		/// <summary>
		/// The type of class T with the id; null for an unknown id.
		/// </summary>
		public static T GetByIdWithNull<T>(this int id) where T : TypeBase
		{
			return TypesManager.GetByIdWithNull<T>(id);
		}
	}
}
