/*
 * Turns a stream of vehicle positions into a map layer that draws a trail of dots and a
 * heading-rotated vehicle marker for either a ship or an ROV. A timer, started by Connect, calls
 * OnUpdateVehiclePositions, which appends the current fix from the shared PositionSingleton to the
 * layer's table and raises item-added and items-updated events. Draw reads that same table under a
 * lock, dotting recent in-view rows and placing the vehicle symbol at the last one, with colour,
 * size and trail length taken from per-platform settings. Extent and AreaOfInterest are rebuilt
 * from the table's rows on every read, and Disconnect stops the timer and feed and reports the
 * final position.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.Timers;

using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;

namespace ArcMapNav
{
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("219a676c-72c0-4af3-8aed-b9be7ba91864")]
    [ProgId("ArcMapNav.RealtimeNavLayerClass")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class RealtimeNavLayerClass : CustomLayerBase
    {
        
        // Private Variables
        private string m_pltfrmName;
        /// <summary>
        /// Compared with the exact, case-sensitive strings "Ship" and "ROV" throughout; any other
        /// value matches none of those branches.
        /// </summary>
        private string m_platformType;
        /// <summary>
        /// Heading of the last in-view fix seen by Draw; ApplyRotation reads it, so it must be set
        /// in the same Draw pass before the vehicle symbol is built.
        /// </summary>
        private double m_heading;
        private double m_symbolSize;
        private int m_symbolLineWidth;
        private IColor m_symbolColor;
        /// <summary>
        /// A single colour instance that is reused: Draw rewrites its channels from settings and
        /// points m_symbolColor at it.
        /// </summary>
        private RgbColorClass m_symbolColorClass;

        // Public Timers
        public System.Timers.Timer m_timer = null;

        // Private Variables
        private string m_iconFolder = string.Empty;
        /// <summary>
        /// When not null, drawn points and returned extents are projected into this spatial
        /// reference.
        /// </summary>
        private ISpatialReference m_layerSpatialRef = null;
        private IDisplay m_display = null;
        /// <summary>
        /// True until the first geography draw, which stores that Display in m_display.
        /// </summary>
        private bool m_bOnce = true;
        private IPoint m_point = null;
        private IPoint m_lastPoint = null;
        private IPoint m_previousShipPoint = new PointClass();
        private IPoint m_previousRovPoint = new PointClass();
        private IEnvelope m_env = null;
        /// <summary>
        /// The last ship fix reported through OnRealtimeNavItemsUpdated. These fields are static
        /// and so are shared by every instance, which means an identical fix already reported by
        /// one ship layer raises nothing from another.
        /// </summary>
        private static double m_lastShipLon = 0.0d;
        private static double m_lastShipLat = 0.0d;
        private static double m_lastShipHeading = 0.0d;
        /// <summary>
        /// The ROV counterparts of the ship fields above, shared across all instances in the same
        /// way.
        /// </summary>
        private static double m_lastRovLon = 0.0d;        
        private static double m_lastRovLat = 0.0d;
        private static double m_lastRovHeading = 0.0d;
        /// <summary>
        /// Both the timer path and Disconnect read the current fix from this shared source.
        /// </summary>
        private PositionSingleton m_pos = null;


        /// <summary>
        /// platformType fixes ship or ROV behaviour for the layer's whole life. Any exception is
        /// traced and swallowed, so a failure partway leaves every field assigned after it null.
        /// </summary>
        public RealtimeNavLayerClass(string platformType)
        {
            try
            {                
                // Initialize Class Variables
                m_sName = "Realtime Nav";
                m_IsCached = true;
                m_platformType = platformType;

                // Construct Variables
                m_timer = new System.Timers.Timer(ArcMapNav.Properties.Settings.Default.updateRate * 1000);
                // The interval above is updateRate times 1000 milliseconds, so an updateRate of 5
                // fires Elapsed every 5000 ms. The timer stays off until Connect enables it.
                m_timer.Enabled = false;
                m_timer.Elapsed += new ElapsedEventHandler(OnUpdateVehiclePositions);
                m_symbolColorClass = new RgbColorClass();
                
                // Initialize data table to hold data
                InitializeTables(ref m_table);

                // Initialize environment
                m_point = new PointClass();
                m_lastPoint = new PointClass();
                m_env = new EnvelopeClass();
                m_pos = PositionSingleton.Instance;
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.Message + "\n" + exception.StackTrace);
            }
        }

        /// <summary>
        /// The finalizer stops the timer when the layer is collected. It runs on the finalizer
        /// thread, so it leaves the shared data feed and the update handlers alone.
        /// </summary>
        ~RealtimeNavLayerClass()
        {
            if (null != m_timer) m_timer.Enabled = false;
        }

        /// <summary>
        /// Draws only in the geography phase and returns early without a display or table. Rows are
        /// visited in insertion order, so the vehicle symbol lands on the newest in-view fix, using
        /// that fix's heading.
        /// </summary>
        public override void Draw(esriDrawPhase drawPhase, IDisplay Display, ITrackCancel trackCancel)
        {
            if (drawPhase != esriDrawPhase.esriDPGeography) return;
            if (Display == null) return;
            if (m_table == null) return;
            
            if(m_bOnce)
            {
                m_display = Display;
                m_bOnce = false;
            }
                
            // m_point is one reused object. Each in-view row overwrites its coordinates and
            // m_lastPoint is pointed at it, so after the loop it holds the last in-view
            // coordinates.
            m_point.SpatialReference = m_spatialRef;
            // The visible bounds are compared directly against raw longitude and latitude values
            // below.
            IEnvelope env = Display.DisplayTransformation.FittedBounds;

            ISymbol symbol = null;
            // m_lastPoint is reset on every draw, so it ends up as the last fix inside the visible
            // bounds. If no fix is in view it stays null and no vehicle symbol is drawn.
            m_lastPoint = null;
                
            int i = 0;
            // The timer adds rows on a pool thread, so the table is read under its lock.
            lock (m_table)
            foreach (DataRow dbrow in m_table.Rows)
            {
                i++;
                m_pltfrmName = Convert.ToString(dbrow[2]);

                // One hour is the trail kept for any platform type other than Ship or ROV.
                TimeSpan trailToKeep = new TimeSpan(1, 0, 0);
                if (m_platformType.Equals("Ship"))
                {
                    // The trail setting is in minutes and is converted as minutes × 60 × ticks per
                    // second: a shipTrail of 30 gives 30 × 60 × 10,000,000 = 18,000,000,000 ticks,
                    // which is 30 minutes.
                    trailToKeep = new TimeSpan((long)(ArcMapNav.Properties.Settings.Default.shipTrail * 60.0 * TimeSpan.TicksPerSecond));
                    // Settings are reread for every row, so a change to colour, size or width
                    // shows on the next draw.
                    m_symbolColorClass.Red = ArcMapNav.Properties.Settings.Default.shipColor.R;
                    m_symbolColorClass.Green = ArcMapNav.Properties.Settings.Default.shipColor.G;
                    m_symbolColorClass.Blue = ArcMapNav.Properties.Settings.Default.shipColor.B;
                    m_symbolColor = m_symbolColorClass;
                    m_symbolSize = ArcMapNav.Properties.Settings.Default.shipSize;
                    m_symbolLineWidth = ArcMapNav.Properties.Settings.Default.shipWidth;
                }
                else if (m_platformType.Equals("ROV"))
                {
                    trailToKeep = new TimeSpan((long)(ArcMapNav.Properties.Settings.Default.rovTrail * 60.0 * TimeSpan.TicksPerSecond));
                    m_symbolColorClass.Red = ArcMapNav.Properties.Settings.Default.rovColor.R;
                    m_symbolColorClass.Green = ArcMapNav.Properties.Settings.Default.rovColor.G;
                    m_symbolColorClass.Blue = ArcMapNav.Properties.Settings.Default.rovColor.B;
                    m_symbolColor = m_symbolColorClass;
                    m_symbolSize = ArcMapNav.Properties.Settings.Default.rovSize;
                    m_symbolLineWidth = ArcMapNav.Properties.Settings.Default.rovWidth;
                }

                // Don't draw any vehicle positions past the envelope display time!
                DateTime lastTime = Convert.ToDateTime(dbrow[5]);
                DateTime showPositionsSince = DateTime.UtcNow.Subtract(trailToKeep);
                // A row older than the trail window is skipped unless it is the last row (i equals
                // the row count), so the newest fix is always tested. For example, with a
                // 30-minute trail, a lone fix from an hour ago still gets a dot and the vehicle
                // symbol if it is in view.
                if (lastTime.CompareTo(showPositionsSince) < 0 && i != m_table.Rows.Count) continue;

                double lat = Convert.ToDouble(dbrow[3]);
                double lon = Convert.ToDouble(dbrow[4]);

                // The bounds test is inclusive, so a fix lying exactly on the edge of the view is
                // still drawn.
                if (lon >= env.XMin && lon <= env.XMax && lat >= env.YMin && lat <= env.YMax)
                {
                    m_heading = Convert.ToDouble(dbrow[6]);
                    m_point.X = lon;
                    m_point.Y = lat;
                    if (null != m_layerSpatialRef) m_point.Project(m_layerSpatialRef);
                    // Each trail dot is a new marker of size 2 in the platform colour.
                    SimpleMarkerSymbolClass trailPoint = new SimpleMarkerSymbolClass();
                    trailPoint.Color = m_symbolColor;
                    trailPoint.Size = 2;
                    Display.SetSymbol(trailPoint);
                    Display.DrawPoint(m_point);
                    m_lastPoint = m_point;
                }                   
            }

            if (null == m_lastPoint) return;
            // The vehicle marker is built fresh on each draw and then given the last in-view
            // heading, the configured size and the colour. Each Apply method changes the symbol it
            // receives and returns it.
            symbol = GetSymbol();
            symbol = ApplyRotation(symbol as IMarkerSymbol) as ISymbol;
            symbol = ApplySize(symbol as IMarkerSymbol) as ISymbol;
            symbol = ApplyColor(symbol as IMarkerSymbol) as ISymbol;
            Display.SetSymbol(symbol);
            Display.DrawPoint(m_lastPoint);
        }


        /// <summary>
        /// Loaded on first use from OBVAREXEnvironment and cached in m_spatialRef. GetLayerExtent
        /// fills the same field, so either one may set it first.
        /// </summary>
        public override ISpatialReference SpatialReference
        {
            get
            {
                if (null == m_spatialRef)
                {
                    m_spatialRef = OBVAREXEnvironment.getSpatialReference();
                }
                return m_spatialRef;
            }
        }

        /// <summary>
        /// Returns a new UID on each call, holding the same GUID as the class's Guid attribute.
        /// </summary>
        public override UID ID
        {
            get
            {
                UID uid = new UIDClass();
                uid.Value = "{219a676c-72c0-4af3-8aed-b9be7ba91864}";
                return uid;
            }
        }

        /// <summary>
        /// Returns the same envelope as Extent, recomputed on every read.
        /// </summary>
        public override IEnvelope AreaOfInterest
        {
            get
            {
                return Extent;
            }
        }

        /// <summary>
        /// Rebuilt from all table rows on every read. The stored m_extent is cloned first, so
        /// projecting the returned envelope leaves the stored one in its original spatial
        /// reference.
        /// </summary>
        public override IEnvelope Extent
        {
            get
            {
                m_extent = GetLayerExtent();
                if (null == m_extent) return null;
                IEnvelope env = ((IClone)m_extent).Clone() as IEnvelope;
                if (null != m_layerSpatialRef) env.Project(m_layerSpatialRef);
                return env;
            }
        }

        // Event to add new realtime items
        public event RealtimeNavItemAdded OnRealtimeNavItemAdded;

        // Event to update realtime items
        public event RealtimeNavItemsUpdated OnRealtimeNavItemsUpdated;

        /// <summary>
        /// Enables the timer and runs one update at once instead of waiting a full interval.
        /// Passing this layer as the sender makes OnUpdateVehiclePositions raise the items-updated
        /// event even when the fix matches the last one reported.
        /// </summary>
        public void Connect()
        {
            m_timer.Enabled = true;

            OnUpdateVehiclePositions(this, new EventArgs());
        }

        /// <summary>
        /// Stops periodic updates and the data feed, then reports the current position once if
        /// there is a listener. For a platform type other than ROV or Ship, listeners receive null
        /// arguments. The trace message is written only when a listener exists.
        /// </summary>
        public void Disconnect()
        {
            m_timer.Enabled = false;
            DataFeedThread.stopThread();
            if (OnRealtimeNavItemsUpdated != null)
            {
                RealtimeNavItemEventArgs e = null;
                if (m_platformType.Equals("ROV"))
                {
                    e = new RealtimeNavItemEventArgs(m_pos.RovName, m_pos.RovLat, m_pos.RovLon, ArcMapNav.Properties.Settings.Default.rovTrail);
                }
                else if (m_platformType.Equals("Ship"))
                {
                    e = new RealtimeNavItemEventArgs(m_pos.ShipName, m_pos.ShipLat, m_pos.ShipLon, ArcMapNav.Properties.Settings.Default.shipTrail);
                }

                OnRealtimeNavItemsUpdated(this, e);
                Trace.TraceInformation("RealtimeNavLayer " + m_platformType + " update thread has been terminated");
            }
        }

        public string getPlatformType()
        {
            return m_platformType;
        }

        /// <summary>
        /// Unions the point envelope of every row, taking Y from latitude and X from longitude.
        /// With an empty table, the result is the new empty envelope rather than null.
        /// </summary>
        private IEnvelope GetLayerExtent()
        {
            if (null == m_spatialRef)
            {
                m_spatialRef = OBVAREXEnvironment.getSpatialReference();
            }

            IEnvelope env = new EnvelopeClass();
            env.SpatialReference = m_spatialRef;
            IPoint point = new PointClass();
            point.SpatialReference = m_spatialRef;
            
            lock (m_table)
            foreach (DataRow dbrow in m_table.Rows)
            {
                point.Y = Convert.ToDouble(dbrow[3]);
                point.X = Convert.ToDouble(dbrow[4]);
                env.Union(point.Envelope);
            }
            return env;
        }

        /// <summary>
        /// Adds six typed columns to the table it is given and makes the first one
        /// auto-incrementing and read-only.
        /// </summary>
        private void InitializeTables(ref DataTable table)
        {
            //create a table to hold the data here
            table.Columns.Add(new DataColumn("EPOCHSECS", typeof(double)));
            table.Columns.Add(new DataColumn("PLTFRMNAME", typeof(string)));
            table.Columns.Add(new DataColumn("LAT", typeof(double)));
            table.Columns.Add(new DataColumn("LON", typeof(double)));
            table.Columns.Add(new DataColumn("DATETIME", typeof(DateTime)));
            table.Columns.Add(new DataColumn("HEADING", typeof(double)));
            
            // AutoIncrement fills this column on each NewRow, which is why the AddRealtime methods
            // write it only when AutoIncrement is off.
            table.Columns[0].AutoIncrement = true;
            table.Columns[0].ReadOnly = true;
        }

        /// <summary>
        /// Serves both as the timer handler and as the first step of Connect. It appends a fresh
        /// row, then takes the last row whose name is in a fixed list for the platform type. It
        /// raises items-updated only if that row's position or heading differs from the last
        /// reported values, or if the sender is a layer of this class. If no row matches, indexing
        /// at -1 throws and the general catch only traces it.
        /// </summary>
        public void OnUpdateVehiclePositions(object sender, EventArgs e)
        {
            try
            {
                DataRow[] rows;
                DataRow row;
                double lat;
                double lon;
                double heading;
                RealtimeNavItemEventArgs realtimeNavItemEventArgs;

                if (m_platformType.Equals("Ship"))
                {
                    AddRealtimeShipItem();
                    rows = m_table.Select("PLTFRMNAME = 'Rachel Carson' OR PLTFRMNAME = 'Western Flyer' OR PLTFRMNAME = 'Ship'");
                    row = rows[rows.Length - 1];
                    lat = Convert.ToDouble(row[3]);
                    lon = Convert.ToDouble(row[4]);
                    heading = Convert.ToDouble(row[6]);
                    // This is an exact floating-point comparison, so any change in longitude,
                    // latitude or heading counts as movement. A repeated identical fix raises
                    // nothing on a timer tick but still raises on Connect.
                    if (lon != m_lastShipLon || lat != m_lastShipLat || heading != m_lastShipHeading || sender is RealtimeNavLayerClass)
                    {
                        m_lastShipLon = lon;
                        m_lastShipLat = lat;
                        m_lastShipHeading = heading;
                        if (null != OnRealtimeNavItemsUpdated)
                        {
                            realtimeNavItemEventArgs = new RealtimeNavItemEventArgs(m_pos.ShipName, lat, lon, ArcMapNav.Properties.Settings.Default.shipTrail);
                            OnRealtimeNavItemsUpdated.Invoke(this, realtimeNavItemEventArgs);
                        }
                    }
                }
                else if (m_platformType.Equals("ROV"))
                {
                    AddRealtimeROVItem();
                    String query = "PLTFRMNAME = 'Ventana' OR PLTFRMNAME = 'Tiburon' OR PLTFRMNAME = 'Doc Ricketts' OR PLTFRMNAME = 'Drifter'";
                    rows = m_table.Select(query);                    
                    row = rows[rows.Length - 1];
                    lat = Convert.ToDouble(row[3]);
                    lon = Convert.ToDouble(row[4]);
                    heading = Convert.ToDouble(row[6]);
                    // Follows the same change test as the ship branch, against the shared ROV
                    // values.
                    if (lon != m_lastRovLon || lat != m_lastRovLat || heading != m_lastRovHeading || sender is RealtimeNavLayerClass)
                    {
                        m_lastRovLon = lon;
                        m_lastRovLat = lat;
                        m_lastRovHeading = heading;
                        if (null != OnRealtimeNavItemsUpdated)
                        {
                            realtimeNavItemEventArgs = new RealtimeNavItemEventArgs(m_pos.RovName, lat, lon, ArcMapNav.Properties.Settings.Default.rovTrail);
                            OnRealtimeNavItemsUpdated.Invoke(this, realtimeNavItemEventArgs);
                        }
                    }
                }                
            }
            catch (InvalidComObjectException ioe)
            {
                // COM wrapper errors are traced apart from other exceptions but handled the same
                // way, and neither kind stops the timer.
                Trace.TraceError(ioe.Message + "\n" + ioe.StackTrace);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message + "\n" + exc.StackTrace);
            }
        }

        /// <summary>
        /// Returns a new VehicleMarkerSymbol built with the line width Draw last read, or null for
        /// any other platform type.
        /// </summary>
        protected override ISymbol GetSymbol()
        {
            ISymbol symbol = null;
            if (m_platformType.Equals("Ship"))
            {

                symbol = new VehicleMarkerSymbol("Ship", m_symbolLineWidth);
            }
            else if (m_platformType.Equals("ROV"))
            {
                symbol = new VehicleMarkerSymbol("ROV", m_symbolLineWidth);
            }
            else
            {
                symbol = null;
            }
            return symbol;
        }

        /// <summary>
        /// Subtracting from 360 turns the heading round in the opposite sense: a heading of 90
        /// gives an angle of 270, and a heading of 0 gives 360, which is the same as 0.
        /// </summary>
        private IMarkerSymbol ApplyRotation(IMarkerSymbol pMarkerSym)
        {
            pMarkerSym.Angle = 360 - m_heading;
            return pMarkerSym;
        }

        /// <summary>
        /// Size and colour come from the values Draw last read from settings during its row loop.
        /// </summary>
        private IMarkerSymbol ApplySize(IMarkerSymbol pMarkerSym)
        {
            pMarkerSym.Size = m_symbolSize; 
            return pMarkerSym;
        }

        private IMarkerSymbol ApplyColor(IMarkerSymbol pMarkerSym)
        {
            pMarkerSym.Color = m_symbolColor;
            return pMarkerSym;
        }

        /// <summary>
        /// Appends the ROV's current fix from m_pos, stamped with the current UTC time, then raises
        /// the item-added event with the ROV trail setting.
        /// </summary>
        private void AddRealtimeROVItem()
        {
            DataRow row = m_table.NewRow();
            // Runs only when the first column is not auto-incrementing, and stores only the
            // millisecond part of the current time, from 0 to 999.
            if (!m_table.Columns[0].AutoIncrement)
                row[0] = System.DateTime.UtcNow.Millisecond;
            row[1] = 0;
            row[2] = m_pos.RovName;
            row[3] = m_pos.RovLat;
            row[4] = m_pos.RovLon;
            row[6] = m_pos.RovHeading;
            // Draw compares this time against DateTime.UtcNow minus the trail, so both sides of
            // that comparison are in UTC.
            row[5] = System.DateTime.UtcNow;
            // The table is locked while the row is added because the timer raises Elapsed on a
            // pool thread. The NewRow call is outside this lock.
            lock (m_table)
            {
                m_table.Rows.Add(row);
            }
            if (null != OnRealtimeNavItemAdded)
            {
                RealtimeNavItemEventArgs realtimeNavItemEventArgs = new RealtimeNavItemEventArgs(m_pos.RovName, m_pos.RovLat, m_pos.RovLon, ArcMapNav.Properties.Settings.Default.rovTrail);
                OnRealtimeNavItemAdded.Invoke(this, realtimeNavItemEventArgs);
            }
        }

        /// <summary>
        /// Follows the same steps as AddRealtimeROVItem, using the ship fields of m_pos and the
        /// ship trail setting.
        /// </summary>
        private void AddRealtimeShipItem()
        {
            DataRow row = m_table.NewRow();
            if (!m_table.Columns[0].AutoIncrement)
                row[0] = System.DateTime.UtcNow.Millisecond;
            row[1] = 0;
            row[2] = m_pos.ShipName;
            row[3] = m_pos.ShipLat;
            row[4] = m_pos.ShipLon;
            row[5] = System.DateTime.UtcNow;
            row[6] = m_pos.ShipHeading;
            lock (m_table)
            {
                m_table.Rows.Add(row);
            }
            if (null != OnRealtimeNavItemAdded)
            {
                RealtimeNavItemEventArgs realtimeNavItemEventArgs = new RealtimeNavItemEventArgs(m_pos.ShipName, m_pos.ShipLat, m_pos.ShipLon, ArcMapNav.Properties.Settings.Default.shipTrail);
                OnRealtimeNavItemAdded.Invoke(this, realtimeNavItemEventArgs);
            }
        }
    }
}
