/*
 * Declares a handler type for updating a vehicle position, with the same arguments as a
 * System.Timers elapsed event.
 */
namespace ArcMapNav
{
    public delegate void UpdateVehiclePositionHandler(object sender, System.Timers.ElapsedEventArgs args);
}
