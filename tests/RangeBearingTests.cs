/*
 * Tests the range and bearing tool: dragging in the data view shows geodesic range and bearing on
 * the status bar, and releasing shows a summary dialog. The constructor fixes an 8 by 6 degree
 * extent so that pixel positions map to round coordinates. The cases cover pausing and resuming
 * live layers during a drag, a westward bearing, a click with no drag, a hook without a view, and
 * refusing the layout view.
 */
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using Xunit;

namespace ArcMapNav.Tests
{
    public class RangeBearingTests
    {
        private readonly MxApplication m_app = new MxApplication();
        private readonly System.Collections.Generic.List<ICommand> m_commands;
        private readonly ITool m_tool;

        public RangeBearingTests()
        {
            m_commands = Host.LoadCommands(typeof(SetupCmd).Assembly, m_app);
            m_tool = m_commands.OfType<RangeBearingTool>().Single();
            // 800 x 600 pixels over 8 x 6 degrees: pixel (400, 300) is 0, 0 and a pixel is 0.01 degree.
            ((IMxDocument)m_app.Document).ActiveView.Extent = new EnvelopeClass { XMin = -4, XMax = 4, YMin = -3, YMax = 3 };
        }

        [Fact]
        public void DragShowsRangeAndBearingThenTheSummaryAndResumesLiveLayers()
        {
            PositionSingleton pos = PositionSingleton.Instance;
            pos.ShipName = OBVAREXEnvironment.SHIP;
            pos.ShipLat = 36.8;
            pos.ShipLon = -121.9;
            ICommand shipLayer = m_commands.OfType<AddShipRealtimeNavLayer>().Single();
            shipLayer.OnClick();
            RealtimeNavLayerClass layer = AddShipRealtimeNavLayer.getShipRealtimeNavLayer();
            try
            {
                // Pressing is expected to stop the live layer's timer until release.
                m_tool.OnMouseDown(1, 0, 400, 300);
                Assert.False(layer.m_timer.Enabled);
                // Pixel (500, 200) is 100 pixels right of and above the origin, so 1 E, 1 N.
                m_tool.OnMouseMove(1, 0, 500, 200);
                // The geodesic from 0, 0 to 1 N, 1 E on WGS 84: 156899.568 m at 45.188 degrees.
                string live = "Range: 156899.6 m (84.72 nm)    Bearing: 45.2 true";
                // 84.72 nm is 156899.6 m divided by 1852.
                Assert.Equal(live, m_app.StatusBar.get_Message(0));

                // Release shows the summary, which Closing catches, and restarts the timer.
                var summary = Dialogs.Closing(() => m_tool.OnMouseUp(1, 0, 500, 200));
                // The summary repeats the live line, then gives the start at the origin and the
                // end at 1 N, 1 E.
                Assert.StartsWith(live + "\n\nStart: 0° ", summary.Single());
                Assert.EndsWith("\nEnd:   1  1", summary.Single());
                Assert.True(layer.m_timer.Enabled);
            }
            finally
            {
                // A second click removes the ship layer, and the timer is also turned off
                // directly.
                shipLayer.OnClick();
                layer.m_timer.Enabled = false;
            }
        }

        [Fact]
        public void WestwardDragGivesABearingWithin0To360()
        {
            m_tool.OnMouseDown(1, 0, 400, 300);
            // 100 pixels left of the origin is 1 W on the equator: 111319.5 m, 60.11 nm, and a
            // bearing of 270 rather than -90.
            m_tool.OnMouseMove(1, 0, 300, 300);
            Dialogs.Closing(() => m_tool.OnMouseUp(1, 0, 300, 300));
            Assert.Equal("Range: 111319.5 m (60.11 nm)    Bearing: 270 true", m_app.StatusBar.get_Message(0));
        }

        [Fact]
        public void AClickWithoutADragMeasuresFromThePressPoint()
        {
            m_tool.OnMouseDown(1, 0, 400, 300);
            m_tool.OnMouseMove(1, 0, 300, 300);
            // This completed westward drag leaves an older end point behind.
            Dialogs.Closing(() => m_tool.OnMouseUp(1, 0, 300, 300));

            // A press and release at 1 N, 1 E with no move must measure from this press, so both
            // ends read 1 1 and the old range is gone.
            m_tool.OnMouseDown(1, 0, 500, 200);
            var summary = Dialogs.Closing(() => m_tool.OnMouseUp(1, 0, 500, 200));
            Assert.DoesNotContain("111319.5", summary.Single());
            Assert.EndsWith("\nStart: 1  1\nEnd:   1  1", summary.Single());
        }

        [Fact]
        public void AHookWithoutAViewLeavesTheToolDisabled()
        {
            RangeBearingTool tool = new RangeBearingTool();
            // OnCreate gets a hook that is not an application, so the tool has no view to measure
            // in.
            tool.OnCreate(new object());
            Assert.False(tool.Enabled);
        }

        [Fact]
        public void OnlyTheDataViewMeasures()
        {
            ((MxDocument)m_app.Document).ActiveView = new LayoutView();
            // Only the press shows the message, and the move and release that follow must do
            // nothing.
            var messages = Dialogs.Closing(() => m_tool.OnMouseDown(1, 0, 400, 300));
            m_tool.OnMouseMove(1, 0, 500, 200);
            var summary = Dialogs.Closing(() => m_tool.OnMouseUp(1, 0, 500, 200));

            Assert.Equal(new[] { "Range and Bearing tool works only in Data View" }, messages);
            Assert.Null(m_app.StatusBar.get_Message(0));
            Assert.Empty(summary);
        }

        /// <summary>
        /// A minimal IActiveView whose only role is to differ from the data view; its members do
        /// nothing or return defaults.
        /// </summary>
        private class LayoutView : IActiveView
        {
            public IScreenDisplay ScreenDisplay { get { return new ScreenDisplayClass(); } }
            public IEnvelope Extent { get; set; }
            public short get_ScreenCacheID(esriViewDrawPhase phase, object Data) { return 0; }
            public void PartialRefresh(esriViewDrawPhase phase, object Data, IEnvelope envelope) { }
            public void Refresh() { }
        }
    }
}
