/*
 * Checks that markpoints are written to a per-day shapefile in a temporary folder and shown as one
 * map layer. The constructor gives each test its own folder, seeds the shared position and
 * settings, adds a base layer and loads the commands. ReadDayFile reads the shapefile back with
 * NetTopologySuite, and DayLayers counts the map layers that carry the day file's name. The tests
 * cover a quick markpoint from either vehicle, the click tool, the no-feed message, and appending
 * to a file whose layer was removed.
 */
using System;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.SystemUI;
using NetTopologySuite.Features;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace ArcMapNav.Tests
{
    public class MarkpointTests
    {
        /// <summary>
        /// xUnit builds a fresh instance for each test, and each instance gets a new GUID, so every
        /// test starts with an empty folder.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "markpts-" + Guid.NewGuid().ToString("N"));
        private readonly MxApplication m_app = new MxApplication();
        private readonly IMap m_map;
        private readonly System.Collections.Generic.List<ICommand> m_commands;

        public MarkpointTests()
        {
            Directory.CreateDirectory(m_dir);
            // Points the commands at this folder. With makeComment off, the tests expect an empty
            // COMMENT.
            Properties.Settings.Default.markpointDir = m_dir;
            Properties.Settings.Default.makeComment = false;
            PositionSingleton pos = PositionSingleton.Instance;
            pos.ShipName = OBVAREXEnvironment.SHIP;
            pos.RovName = OBVAREXEnvironment.DRIFTER;
            pos.ShipLat = 36.8;
            pos.ShipLon = -121.9;
            pos.ShipHeading = 90f;
            pos.RovLat = 36.7;
            pos.RovLon = -121.8;
            m_map = ((IMxDocument)m_app.Document).FocusMap;
            // A layer unrelated to markpoints, so DayLayers has to tell the day layer apart from
            // it.
            m_map.AddLayer(new FeatureLayerClass { Name = "Base" });
            m_commands = Host.LoadCommands(typeof(SetupCmd).Assembly, m_app);
        }

        /// <summary>
        /// The quick markpoint is the CenterMarkCommand among the loaded commands.
        /// </summary>
        private ICommand Quick { get { return m_commands.OfType<CenterMarkCommand>().Single(); } }

        /// <summary>
        /// The file name stem comes from today's UTC date and matches the name the commands give
        /// the day file and its layer.
        /// </summary>
        private static string DayFile { get { return DateTime.UtcNow.ToString("yyyy-MM-dd") + "-markpts-D"; } }

        private Feature[] ReadDayFile() { return Shapefile.ReadAllFeatures(Path.Combine(m_dir, DayFile + ".shp")); }

        private int DayLayers()
        {
            int count = 0;
            IEnumLayer layers = m_map.get_Layers();
            // Counts rather than finds, so a duplicate layer after a second click would show up as
            // 2.
            for (ILayer layer = layers.Next(); layer != null; layer = layers.Next()) if (layer.Name == DayFile) count++;
            return count;
        }

        [Theory]
        [InlineData("Ship", "SHIP", -121.9, 36.8)]
        [InlineData("ROV", "DRIFTER", -121.8, 36.7)]
        public void QuickMarkpointWritesTheCenteringVehicleToTodaysFile(string centering, string source, double lon, double lat)
        {
            // centeringVehicle picks which position becomes the mark. The ship's latitude,
            // longitude and heading are recorded either way.
            Properties.Settings.Default.centeringVehicle = centering;
            Quick.OnClick();

            Feature mark = ReadDayFile().Single();
            Assert.Equal(lon, (double)mark.Attributes["MARK_LON"], 6);
            Assert.Equal(lat, (double)mark.Attributes["MARK_LAT"], 6);
            Assert.Equal(source, mark.Attributes["MARK_SRC"]);
            Assert.True(string.IsNullOrEmpty((string)mark.Attributes["COMMENT"]));
            Assert.Equal(-121.9, (double)mark.Attributes["SHIP_LON"], 6);
            Assert.Equal(36.8, (double)mark.Attributes["SHIP_LAT"], 6);
            Assert.Equal(90.0, (double)mark.Attributes["SHIP_HEAD"], 6);
            Assert.Equal(lon, mark.Geometry.Coordinate.X, 6);
            Assert.Equal(1, DayLayers());

            // A second click appends to the same shapefile and reuses the layer already on the
            // map.
            Quick.OnClick();
            Assert.Equal(2, ReadDayFile().Length);
            Assert.Equal(1, DayLayers());
        }

        [Fact]
        public void MarkpointToolWritesAUserpointAtTheClickedMapPoint()
        {
            ITool tool = m_commands.OfType<MakeMarkpointTool>().Single();
            // The whole world over the default 800 x 600 pixels: pixel (100, 150) is 135 W, 45 N.
            tool.OnMouseDown(1, 0, 100, 150);

            // The mark takes its position from the clicked map point, and MARK_SRC is USERPOINT
            // instead of a vehicle.
            Feature mark = ReadDayFile().Single();
            Assert.Equal("USERPOINT", mark.Attributes["MARK_SRC"]);
            Assert.Equal(-135.0, (double)mark.Attributes["MARK_LON"], 6);
            Assert.Equal(45.0, (double)mark.Attributes["MARK_LAT"], 6);
            Assert.Equal(45.0, mark.Geometry.Coordinate.Y, 6);
        }

        [Fact]
        public void NoFeedShowsTheMessageAndWritesNoFile()
        {
            // A latitude of 0 counts as no feed, so the message is caught and no file may be
            // created.
            PositionSingleton.Instance.ShipLat = 0;
            var messages = Dialogs.Closing(Quick.OnClick);

            Assert.Equal(new[] { "Must have a Data Feed to make a Quick Markpoint.  Check the data feed in the Setup Window." }, messages);
            Assert.Empty(Directory.GetFiles(m_dir));
        }

        [Fact]
        public void ExistingDayFileIsReopenedAndAppendedTo()
        {
            Quick.OnClick();
            IEnumLayer layers = m_map.get_Layers();
            // The day layer was added above Base, so it is the first one enumerated and the one
            // deleted here.
            m_map.DeleteLayer(layers.Next());
            Assert.Equal(0, DayLayers());

            // The file is still on disk but has no layer, so the click is expected to reopen it,
            // append a second feature and add the layer back.
            Quick.OnClick();
            Assert.Equal(2, ReadDayFile().Length);
            Assert.Equal(1, DayLayers());
        }
    }
}
