/*
 * Holds one process-wide set of the latest ship and ROV values behind a lazily created instance.
 * The getter locks, so concurrent first calls still produce a single object. The properties
 * themselves are plain auto-properties, and each one is read and written on its own.
 */
using System;

namespace ArcMapNav
{
    /// <summary>
    /// The one shared position of the session: NavViaSocket writes the latest ship and ROV fix
    /// here, and the commands, layers and console monitor read it.
    /// </summary>
    public sealed class PositionSingleton
    {
        /// <summary>
        /// Null until the first Instance call; nothing shown ever resets it.
        /// </summary>
        private static PositionSingleton instance = null;
        private static readonly object padlock = new object();

        private PositionSingleton()
        {
        }

        public static PositionSingleton Instance
        {
            get
            {
                // The lock is taken on every get, not just the first, so each read of Instance
                // waits on any other thread inside this block.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new PositionSingleton();
                    }
                    return instance;
                }
            }
        }

        public string ShipName { get; set; }
        public string RovName { get; set; }
        public string ShipTime { get; set; }
        public string ShipDate { get; set; }
        public string RovTime { get; set; }
        public string RovDate { get; set; }
        public string MarkpointFileName { get; set; }
        public double ShipLat { get; set; }
        public double ShipLon { get; set; }
        public double RovLat { get; set; }
        public double RovLon { get; set; }
        public double ShipEsecs { get; set; }
        public float ShipHeading { get; set; }
        public float RovHeading { get; set; }
        public float RovDepth { get; set; }
        public DateTime ShipDateTime { get; set; }
    }
}
