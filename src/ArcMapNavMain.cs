/*
 * Console test harness. It starts the data feed thread on the "host:port" from the first argument
 * or the navServer setting, then prints the ship's name, latitude, longitude and heading and the
 * ROV's name, position, heading and depth.
 */
using System;
using System.Threading;

namespace ArcMapNav
{
    class ArcMapNavMain
    {
        //Console app for testing.

        public static void Main(string[] args)
        {
            // The feed's "host:port" is the first argument, else the setting.
            DataFeedThread.startThread(args.Length > 0 ? args[0] : Properties.Settings.Default.navServer);
            PositionSingleton p = PositionSingleton.Instance;
            // Prints once a second with no exit path, so the program runs until it is stopped from
            // outside.
            while (true)
            {
                Console.Write("Ship name, lat, lon = " + p.ShipName +
                    ", " + p.ShipLat + ", " + p.ShipLon);
                Console.Write(", " + p.ShipHeading);
                Console.WriteLine();
                Console.Write("Rov name, lat, lon = " + p.RovName +
                    ", " + p.RovLat + ", " + p.RovLon);
                Console.Write(", " + p.RovHeading + ", " + p.RovDepth);
                Console.WriteLine();
                Thread.Sleep(1000);
            }
        }

    }
}
