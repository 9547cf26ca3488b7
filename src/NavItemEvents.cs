/*
 * Declares the handler signatures for events raised when realtime navigation items are added or
 * updated.
 */
namespace ArcMapNav
{
    public delegate void RealtimeNavItemAdded(object sender, RealtimeNavItemEventArgs args);
    public delegate void RealtimeNavItemsUpdated(object sender, RealtimeNavItemEventArgs args);
}
