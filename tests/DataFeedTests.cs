/*
 * Checks that the feed thread, reading from a local server through Feed, parses each record into
 * the shared PositionSingleton: names, times, dates, positions, headings and depth. Each test
 * starts a Feed, calls Start, then polls with Feed.WaitFor until a field takes a value that only
 * its own record sets, because the singleton keeps values left by earlier tests. The cases cover
 * three header layouts, NO_DATA fields, a comma-decimal default culture, a second Start call, and
 * a record whose ROV time is missing while its fix is present.
 */
using System;
using Xunit;

namespace ArcMapNav.Tests
{
    public class DataFeedTests
    {
        /// <summary>
        /// One process-wide instance shared with every other test class. The tests do not clear it,
        /// so each wait keys on a value from the record under test.
        /// </summary>
        private static readonly PositionSingleton Pos = PositionSingleton.Instance;

        /// <summary>
        /// Each row gives a header line, one record, and the names and values expected from it:
        /// ship longitude and heading, then ROV latitude, longitude and heading. The ROV esecs are
        /// two seconds before the ship's, so RovTime reads 13:59:58 against ShipTime 14:00:00.
        /// </summary>
        [Theory]
        [InlineData("SHIP_ESECS,SHIP_TIME,ATM_PRESSURE",
            "1765634400,T,1013,OK,30.0,-121.5,0,0,0,0,271.5,0,0,0,1765634398,29.99,-121.51,10000,180.5",
            "Rachel Carson", "Ventana", -121.5, 271.5, 29.99, -121.51, 180.5)]
        [InlineData("SHIP,SHIP_ESECS,ROV_MODE",
            "WF,1765634400,DIVE,30.0,-122.1,0,0,0,0,92.5,0,0,0,1765634398,29.98,-122.11,10000,45.5",
            "Western Flyer", "Doc Ricketts", -122.1, 92.5, 29.98, -122.11, 45.5)]
        [InlineData("SHIP,SHIP_ESECS,SHIP_LAT,SHIP_LON,SHIP_HEADING,DRIFTER_ESECS",
            "SH,1765634400,30.0,-122.4,10.5,1765634398,29.97,-122.41,10000,5.5",
            "Ship", "Drifter", -122.4, 10.5, 29.97, -122.41, 5.5)]
        public void FeedFillsPositionFromEachHeaderFormat(string header, string record, string ship, string rov,
            double shipLon, float shipHeading, double rovLat, double rovLon, float rovHeading)
        {
            // Disposing stops the feed thread and closes the server, so the next test can start
            // its own.
            using (Feed feed = new Feed(header, record))
            {
                feed.Start();
                // Waiting on both the ship name and this row's longitude shows that this record
                // was read, not one left by an earlier test.
                Feed.WaitFor(() => ship.Equals(Pos.ShipName) && Pos.ShipLon == shipLon);
                Assert.Equal(rov, Pos.RovName);
                Assert.Equal("14:00:00", Pos.ShipTime);
                Assert.Equal("2025-12-13", Pos.ShipDate);
                Assert.Equal(1765634400.0, Pos.ShipEsecs);
                Assert.Equal(30.0, Pos.ShipLat);
                Assert.Equal(shipHeading, Pos.ShipHeading);
                Assert.Equal("13:59:58", Pos.RovTime);
                Assert.Equal("2025-12-13", Pos.RovDate);
                Assert.Equal(rovLat, Pos.RovLat);
                Assert.Equal(rovLon, Pos.RovLon);
                Assert.Equal(rovHeading, Pos.RovHeading);
                // UNESCO's check value: 10000 dbar at latitude 30 is 9712.653 m.
                Assert.Equal(9712.653, Pos.RovDepth, 2);
            }
        }

        [Fact]
        public void NoFieldsGiveEmptyTimesAndNaN()
        {
            // The second field and every ROV field are NO_DATA, while the ship's latitude,
            // longitude and heading are present.
            using (Feed feed = new Feed("SHIP_ESECS,SHIP_TIME,ATM_PRESSURE",
                "1765634400,NO_DATA,1013,OK,31.0,-121.6,0,0,0,0,271.5,0,0,0,NO_DATA,NO_DATA,NO_DATA,NO_DATA,NO_DATA"))
            {
                // Seeded with a non-empty value so the wait below can pass only once the feed
                // writes the empty time.
                Pos.ShipTime = "set";
                feed.Start();
                Feed.WaitFor(() => Pos.ShipTime == "" && double.IsNaN(Pos.RovLat));
                // Absent fields must overwrite old values: times and dates become empty and
                // numbers become NaN.
                Assert.Equal("", Pos.ShipDate);
                Assert.Equal("", Pos.RovTime);
                Assert.True(double.IsNaN(Pos.RovLon));
                Assert.True(float.IsNaN(Pos.RovHeading));
                Assert.True(float.IsNaN(Pos.RovDepth));
            }
        }

        [Fact]
        public void FeedReadsDotDecimalsWhateverTheLocale()
        {
            // de-DE writes decimals with a comma, and threads that take the default culture, such
            // as a feed thread started after this line, pick it up. The record's dot decimals must
            // still parse.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (Feed feed = new Feed("SHIP,SHIP_ESECS,ROV_MODE",
                    "WF,1765634400,DIVE,30.5,-122.5,0,0,0,0,92.5,0,0,0,1765634398,29.98,-122.11,10000,45.5"))
                {
                    feed.Start();
                    // 30.5 appears in no other test's record, so a match proves this record was
                    // parsed.
                    Feed.WaitFor(() => Pos.ShipLat == 30.5);
                    Assert.Equal(-122.5, Pos.ShipLon);
                    Assert.Equal(92.5f, Pos.ShipHeading);
                }
            }
            finally
            {
                // Null returns new threads to the system culture so that later tests are
                // unaffected.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void StartingTheFeedAgainKeepsTheRunningConnection()
        {
            using (Feed feed = new Feed("SHIP,SHIP_ESECS,ROV_MODE",
                "WF,1765634400,DIVE,30.0,-122.6,0,0,0,0,92.5,0,0,0,1765634398,29.98,-122.11,10000,45.5"))
            {
                feed.Start();
                // The second Start must leave the existing connection in place, and the wait
                // proves that records still arrive afterwards.
                feed.Start();
                Feed.WaitFor(() => Pos.ShipLon == -122.6);
            }
        }

        [Fact]
        public void RovTimeMissingWithValidFixKeepsTheFeedRunning()
        {
            // Two records are served in order: the first lacks the ROV esecs but has a fix, and
            // the second has both.
            using (Feed feed = new Feed("SHIP,SHIP_ESECS,ROV_MODE",
                "WF,1765634400,DIVE,30.0,-122.1,0,0,0,0,92.5,0,0,0,NO_DATA,29.5,-122.11,10000,45.5",
                "WF,1765634401,DIVE,30.0,-122.1,0,0,0,0,92.5,0,0,0,1765634399,29.6,-122.11,10000,45.5"))
            {
                feed.Start();
                Feed.WaitFor(() => Pos.RovLat == 29.5);
                // A missing ROV time gives an empty RovTime while the fix is still stored.
                Assert.Equal("", Pos.RovTime);
                // Reaching the second record shows that the first did not stop the feed. Its ROV
                // esecs are one second later, which gives 13:59:59.
                Feed.WaitFor(() => Pos.RovLat == 29.6);
                Assert.Equal("13:59:59", Pos.RovTime);
            }
        }
    }
}
