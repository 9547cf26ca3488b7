/*
 * Checks that one position update adds a ship row with the current fix and raises
 * OnRealtimeNavItemsUpdated. It also turns off xUnit's parallel test running for the whole
 * assembly. The test classes rely on that because they share PositionSingleton, the settings, the
 * feed thread and Console.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArcMapNav.Tests
{
    public class RealtimeNavLayerTests
    {
        [Fact]
        public void UpdateAddsShipRowAndRaisesUpdatedWithTheFix()
        {
            PositionSingleton pos = PositionSingleton.Instance;
            pos.ShipName = OBVAREXEnvironment.SHIP;
            pos.ShipLat = 36.8;
            pos.ShipLon = -121.9;
            pos.ShipHeading = 45f;
            RealtimeNavLayerClass layer = new RealtimeNavLayerClass("Ship");
            RealtimeNavItemEventArgs raised = null;
            layer.OnRealtimeNavItemsUpdated += (s, e) => raised = e;

            // Called directly instead of through the layer's timer, so exactly one row results.
            layer.OnUpdateVehiclePositions(layer, EventArgs.Empty);

            Assert.Equal(1, layer.NumOfRecords);
            Assert.Equal(OBVAREXEnvironment.SHIP, layer[0]["PLTFRMNAME"]);
            Assert.Equal(36.8, (double)layer[0]["LAT"]);
            Assert.Equal(-121.9, (double)layer[0]["LON"]);
            Assert.Equal(45.0, (double)layer[0]["HEADING"]);
            // The event args carry the vehicle name as ID, the latitude in mapX and the longitude
            // in mapY.
            Assert.NotNull(raised);
            Assert.Equal(OBVAREXEnvironment.SHIP, raised.ID);
            Assert.Equal(36.8, raised.mapX);
            Assert.Equal(-121.9, raised.mapY);
        }
    }
}
