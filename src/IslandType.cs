/*
 * Lists island kinds; NA is the first member and so the default value.
 */
namespace RalsaNo
{
    public enum IslandType
    {
        NA, Resource, Enemies, Empty
}
}
