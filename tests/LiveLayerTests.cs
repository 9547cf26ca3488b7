/*
 * Tests the live vehicle layer, RealtimeNavLayerClass, and the commands that add it: refusing to
 * add without a fix, adding, timed redraws and removal, trail and view filtering in Draw, adopting
 * a layer already on the map, Draw running during updates, and a feed outliving collected layers.
 * Drawing is observed through the text it writes to Console and through
 * ScreenDisplayClass.PointsDrawn. Each test that enables a layer's timer turns it off in finally,
 * because a running timer would keep adding rows and writing output during later tests.
 */
using System;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using Xunit;

namespace ArcMapNav.Tests
{
    public class LiveLayerTests
    {
        [Theory]
        [InlineData("Ship", "Ship Realtime Nav")]
        [InlineData("ROV", "ROV Realtime Nav")]
        public void LayerCommandAddsRedrawsAndRemovesTheLiveLayer(string vehicle, string layerName)
        {
            // A fresh application gives this test an empty focus map.
            MxApplication app = new MxApplication();
            IMap map = ((IMxDocument)app.Document).FocusMap;
            ICommand command = Host.LoadCommands(typeof(SetupCmd).Assembly, app)
                .Single(c => c.GetType().Name == "Add" + (vehicle == "Ship" ? "Ship" : "ROV") + "RealtimeNavLayer");
            PositionSingleton pos = PositionSingleton.Instance;
            // The command treats a latitude of 0 as no fix, so the first click only reports a
            // message.
            pos.ShipLat = pos.RovLat = 0;

            // Closing captures the message box text and dismisses the box so that OnClick can
            // return.
            var messages = Dialogs.Closing(command.OnClick);
            Assert.Equal(new[] { "Not receiving " + vehicle + " position.  Have you connected to the data stream?" }, messages);
            Assert.Equal(0, map.LayerCount);
            Assert.False(command.Checked);

            // The layer is expected to appear only once names and a nonzero fix are present.
            pos.ShipName = OBVAREXEnvironment.SHIP;
            pos.RovName = OBVAREXEnvironment.DRIFTER;
            pos.ShipLat = pos.RovLat = 36.8;
            pos.ShipLon = pos.RovLon = -121.9;
            pos.ShipHeading = pos.RovHeading = 90f;
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            // Synchronized so that writes coming from the layer's timer cannot interleave with the
            // test's reads.
            Console.SetOut(TextWriter.Synchronized(output));
            RealtimeNavLayerClass layer = null;
            try
            {
                command.OnClick();
                // The new layer is the first one the map enumerates.
                layer = (RealtimeNavLayerClass)map.get_Layers().Next();
                Assert.Equal(layerName, layer.Name);
                Assert.True(command.Checked);
                // Adding the layer is expected to switch the map to geographic WGS 84.
                Assert.Equal("GCS_WGS_1984", map.SpatialReference.Name);

                // Moving the fix and turning to heading 30 should produce a second row and a
                // redraw at the new point. The marker angle of 330 is 360 minus the heading, just
                // as heading 45 gives 315 in the next test.
                pos.ShipLat = pos.RovLat = 36.9;
                pos.ShipHeading = pos.RovHeading = 30f;
                Feed.WaitFor(() => layer.NumOfRecords >= 2 && output.ToString().Contains(
                    "DrawPoint (-121.9, 36.9) VehicleMarkerSymbol size=10 angle=330"));
                Assert.Contains("Draw layer '" + layerName + "'", output.ToString());

                // A second click toggles the layer off and unchecks the command.
                command.OnClick();
                Assert.Equal(0, map.LayerCount);
                Assert.False(command.Checked);
            }
            finally
            {
                Console.SetOut(stdout);
                // Stops the layer's timer even if an assertion failed, so it cannot keep updating
                // after the test.
                if (layer != null) layer.m_timer.Enabled = false;
            }
        }

        [Fact]
        public void DrawSkipsRowsPastTheTrailButTheNewestAndRowsOutOfView()
        {
            // With shipTrail at 30, the rows stamped two hours back fall past the trail.
            Properties.Settings.Default.shipTrail = 30;
            RealtimeNavLayerClass layer = new RealtimeNavLayerClass("Ship");
            DateTime now = DateTime.UtcNow;
            // The item layout used here is two leading fields, then platform name, latitude,
            // longitude, UTC time and heading.
            layer.AddItem(new object[] { null, 0, "Ship", 36.5, -121.5, now.AddHours(-2), 0.0 });
            layer.AddItem(new object[] { null, 0, "Ship", 36.6, -121.6, now, 0.0 });
            // This row is recent but sits at 10 N, 10 W, outside the 36 to 37 N, 121 to 122 W
            // view.
            layer.AddItem(new object[] { null, 0, "Ship", 10.0, -10.0, now, 0.0 });
            // Added last, so this is the newest row. It is drawn even though it is past the trail,
            // and the vehicle marker sits here with heading 45.
            layer.AddItem(new object[] { null, 0, "Ship", 36.7, -121.7, now.AddHours(-2), 45.0 });
            ScreenDisplayClass display = new ScreenDisplayClass();
            display.DisplayTransformation.VisibleBounds = new EnvelopeClass { XMin = -122, XMax = -121, YMin = 36, YMax = 37 };
            // The device context's own pen and raster op, which the vehicle marker must give back.
            int pen = Utility.CreatePen(0, 1, 0);
            Utility.SelectObject(display.hDC, pen);
            Utility.SetROP2(display.hDC, 7);
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                layer.Draw(esriDrawPhase.esriDPGeography, display, null);
                // SelectObject and SetROP2 return the previous pen and mode, so getting back the
                // same values shows that Draw restored the device context.
                Assert.Equal(pen, Utility.SelectObject(display.hDC, pen));
                Assert.Equal(7, Utility.SetROP2(display.hDC, 7));

                // With no fix in view there is no vehicle marker to draw.
                display.DisplayTransformation.VisibleBounds = new EnvelopeClass { XMin = 0, XMax = 1, YMin = 0, YMax = 1 };
                // No row lies in this view, so this pass adds nothing to the point count.
                layer.Draw(esriDrawPhase.esriDPGeography, display, null);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            // Two trail points (the recent one in view and the newest) and the vehicle marker.
            Assert.Equal(3, display.PointsDrawn);
            Assert.Contains("DrawPoint (-121.7, 36.7) VehicleMarkerSymbol size=10 angle=315", output.ToString());
        }

        [Theory]
        [InlineData("Ship")]
        [InlineData("ROV")]
        public void LayerCommandTakesOverTheLiveLayerAlreadyOnTheMap(string vehicle)
        {
            MxApplication app = new MxApplication();
            IMap map = ((IMxDocument)app.Document).FocusMap;
            ICommand command = Host.LoadCommands(typeof(SetupCmd).Assembly, app)
                .Single(c => c.GetType().Name == "Add" + vehicle + "RealtimeNavLayer");
            PositionSingleton pos = PositionSingleton.Instance;
            pos.ShipLat = pos.RovLat = 36.8;
            pos.ShipLon = pos.RovLon = -121.9;
            // A layer added straight to the map rather than through the command.
            RealtimeNavLayerClass layer = new RealtimeNavLayerClass(vehicle);
            map.AddLayer(layer);
            try
            {
                // The click is expected to adopt the existing layer and restart its timer rather
                // than add a second layer.
                command.OnClick();
                Assert.Equal(1, map.LayerCount);
                Assert.True(layer.m_timer.Enabled);

                // The adopted layer is the one the next click removes.
                command.OnClick();
                Assert.Equal(0, map.LayerCount);
            }
            finally
            {
                layer.m_timer.Enabled = false;
            }
        }

        [Fact]
        public void DrawReadsTheTableWhileTheTimerAddsRows()
        {
            PositionSingleton pos = PositionSingleton.Instance;
            pos.ShipName = OBVAREXEnvironment.SHIP;
            pos.ShipLat = 36.8;
            pos.ShipLon = -121.9;
            RealtimeNavLayerClass layer = new RealtimeNavLayerClass("Ship");
            ScreenDisplayClass display = new ScreenDisplayClass();
            // A view away from the fix keeps Draw reading the table without drawing any points.
            display.DisplayTransformation.VisibleBounds = new EnvelopeClass { XMin = 0, XMax = 1, YMin = 0, YMax = 1 };
            // Acts as the layer's timer: 300 updates from another thread, each adding one row.
            System.Threading.Thread timer = new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 300; i++) layer.OnUpdateVehiclePositions(null, EventArgs.Empty);
            });
            timer.Start();
            // Draw runs over and over while rows are being added, so an exception from concurrent
            // access would fail the test here.
            while (timer.IsAlive)
            {
                layer.Draw(esriDrawPhase.esriDPGeography, display, null);
                System.Threading.Thread.Sleep(1);
            }
            // Every update landed despite the concurrent reads.
            Assert.Equal(300, layer.NumOfRecords);
        }

        [Fact]
        public void ACollectedLayerLeavesTheFeedRunning()
        {
            using (Feed feed = new Feed("SHIP,SHIP_ESECS,ROV_MODE",
                "WF,1765634400,DIVE,30.0,-122.3,0,0,0,0,92.5,0,0,0,1765634398,29.98,-122.11,10000,45.5"))
            {
                feed.Start();
                PositionSingleton pos = PositionSingleton.Instance;
                Feed.WaitFor(() => pos.ShipLon == -122.3);
                // These layers become garbage at once. NoInlining keeps their references inside
                // MakeLayers' own frame, so none survive in this method when the collector runs.
                MakeLayers();
                // Collects and runs finalizers now, so any cleanup a layer does on collection has
                // happened before the check.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // Cleared so that the wait needs a fresh record from the feed, which shows the
                // feed kept running.
                pos.ShipLon = 0;
                Feed.WaitFor(() => pos.ShipLon == -122.3);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void MakeLayers()
        {
            for (int i = 0; i < 10; i++) new RealtimeNavLayerClass("Ship");
        }
    }
}
