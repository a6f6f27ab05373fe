namespace RalsaNo.State {

    /// <summary>
    /// Table of object type classes. Defines how serialization should be handled.
    /// Deprecated - use game map data strings instead.
    /// </summary>
    [System.Serializable]
	public enum MapEntityClassEnum {
		/// <summary>
		/// Unknown is fixed at 999, so new kinds can be added after Unit without colliding with it.
		/// </summary>
		MapObject,
		Unit,
		Unknown = 999,
    }
}
