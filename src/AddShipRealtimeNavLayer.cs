/*
 * Adds the ArcMap button that puts a live ship track layer on the focus map and takes it off
 * again. When the button is unchecked and PositionSingleton shows a nonzero ship latitude, a click
 * takes the first RealtimeNavLayerClass with platform type "Ship" from the map, or adds a new one
 * named "Ship Realtime Nav" with redraw handlers attached, and then connects it. When the button
 * is checked, a click removes the layer. Each incoming nav item invalidates only the area around
 * the new ship point, while items-updated events from the layer or the setup dialog refresh the
 * whole layer. The layer reference is static and is read by other code through
 * getShipRealtimeNavLayer.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using System.Drawing;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Carto;

namespace ArcMapNav
{
    /// <summary>
    /// The Guid is the class's CLSID and forms the registry key used for category registration.
    /// </summary>
    [Guid("f35da560-972b-4e1d-8e08-1f1d15eced94")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcMapNav.AddShipRealtimeNavLayer")]
    [ComVisible(true)]
    public sealed class AddShipRealtimeNavLayer : BaseCommand
    {

        #region COM Registration Function(s)
        /// <summary>
        /// Called during COM registration; ComVisible(false) keeps these helpers off the COM
        /// interface.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The format string yields
            // HKEY_CLASSES_ROOT\CLSID\{f35da560-972b-4e1d-8e08-1f1d15eced94}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // The command is listed for both map controls and ArcMap.
            ControlsCommands.Register(regKey);
            MxCommands.Register(regKey);
        }
        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ControlsCommands.Unregister(regKey);
            MxCommands.Unregister(regKey);
        }

        #endregion
        #endregion

        /// <summary>
        /// Set in OnCreate from the host hook and used for FocusMap and ActiveView.
        /// </summary>
        private IHookHelper m_hookHelper = null;
        /// <summary>
        /// True while no layer object is held for the next connect.
        /// </summary>
        private bool m_bOnce = true;
        /// <summary>
        /// Backs Checked. It changes only at the end of a click that completes, or in
        /// OnItemDeleted.
        /// </summary>
        private bool m_bConnected = false;

        /// <summary>
        /// Both objects are created in OnCreate and reused for every nav item.
        /// </summary>
        IInvalidArea3 m_invalidArea = null;
        IPoint m_point = null;

        /// <summary>
        /// Dilation handed to InvalidateEx around each ship point.
        /// </summary>
        private double m_trail;
        /// <summary>
        /// Static: every instance of the command shares one current ship layer.
        /// </summary>
        private static RealtimeNavLayerClass m_shipRealtimeNavLayer = null;

        /// <summary>
        /// Its ShipLat tells whether the feed has delivered a ship position.
        /// </summary>
        private PositionSingleton m_pos;

        public AddShipRealtimeNavLayer()
        {
            //Defining category, caption, message, toolTip and name of the command.
            m_category = "ArcMapNav";
            m_caption = "Add ShipRealtimeNav Layer";
            m_message = "Add ShipRealtimeNav Layer";
            m_toolTip = "Add ShipRealtimeNav Layer";
            // Produces the name "ArcMapNav_Add ShipRealtimeNav Layer".
            m_name = m_category + "_" + m_caption;

            try
            {
                //Load the button image from the solution assembly.
                string bitmapResourceName = GetType().Name + ".bmp";
                // Loads AddShipRealtimeNavLayer.bmp from the resources next to this type. A
                // failure is traced, and the command runs without an image.
                m_bitmap = new Bitmap(GetType(), bitmapResourceName); 
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Called once the command is created in the host. OnClick and both handlers rely on every
        /// field set here.
        /// </summary>
        public override void OnCreate(object hook)
        {
            m_hookHelper = new HookHelperClass();
            m_hookHelper.Hook = hook;
            m_pos = PositionSingleton.Instance;
            m_invalidArea = new InvalidArea();
            m_point = new PointClass();
        }

        public override void OnClick()
        {
            try
            {
                if (!m_bConnected)
                {
                    // A latitude of exactly 0 counts as no ship fix. The click then only shows a
                    // message, and the button stays unchecked.
                    if (0 == m_pos.ShipLat)
                    {
                        MessageBox.Show("Not receiving Ship position.  Have you connected to the data stream?", "Not connected");
                        return;
                    }

                    // Checks the focus map's spatial reference through OBVAREXEnvironment before
                    // anything is added.
                    ArcMapNav.OBVAREXEnvironment.CheckSpatialReference(m_hookHelper.FocusMap);

                    m_invalidArea.Display = m_hookHelper.ActiveView.ScreenDisplay;
                    // After a disconnect m_bOnce is true again, so a reconnect builds a new layer
                    // object.
                    if (m_bOnce)
                    {
                        m_shipRealtimeNavLayer = new RealtimeNavLayerClass("Ship");
                        m_bOnce = false;
                    }

                    // Check if Ship layer exists
                    bool shipLayerExist = false;
                    ILayer plyr = null;
                    // Skipped for an empty map. Otherwise the layers are walked in order until a
                    // ship-typed real-time layer is found.
                    if (0 != m_hookHelper.FocusMap.LayerCount)
                    {
                        IEnumLayer layers = m_hookHelper.FocusMap.get_Layers();
                        layers.Reset();
                        plyr = layers.Next();
                        while (null != plyr)
                        {
                            if (plyr is RealtimeNavLayerClass)
                            {
                                RealtimeNavLayerClass realtimeClass = (RealtimeNavLayerClass)plyr;
                                if (realtimeClass.getPlatformType().Equals("Ship"))
                                {
                                    // The map's layer replaces the new one; no handlers are
                                    // attached to it here.
                                    m_shipRealtimeNavLayer = realtimeClass;
                                    shipLayerExist = true;
                                    break;
                                }
                            }
                            plyr = layers.Next();
                        }
                    }

                    // If ship layer doesn't exist.  Add one.
                    if (!shipLayerExist)
                    {
                        // A new layer gets its display name, is added to the map, and receives
                        // three handlers: per-item redraw, layer refresh and setup-dialog refresh.
                        plyr = m_shipRealtimeNavLayer;
                        plyr.Name = "Ship Realtime Nav";
                        try
                        {
                            m_hookHelper.FocusMap.AddLayer(plyr);
                            m_shipRealtimeNavLayer.OnRealtimeNavItemAdded += OnShipRealtimeNavItemAdded;
                            m_shipRealtimeNavLayer.OnRealtimeNavItemsUpdated += OnShipRealtimeNavItemsUpdated;
                            SetupDlg.getInstance().OnRealtimeNavItemsUpdated += OnShipRealtimeNavItemsUpdated;
                        }
                        catch (Exception ex)
                        {
                            // A failure in AddLayer or a subscription is only traced; Connect
                            // still runs afterwards.
                            Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
                        }
                    }

                    // Connect is called whether the layer was found or added.
                    m_shipRealtimeNavLayer.Connect();
                }
                else
                {
                    // Removes the layer and the setup-dialog subscription. Clearing the field and
                    // setting m_bOnce makes the next connect start from a new layer.
                    m_hookHelper.FocusMap.DeleteLayer(m_shipRealtimeNavLayer);
                    SetupDlg.getInstance().OnRealtimeNavItemsUpdated -= OnShipRealtimeNavItemsUpdated;
                    m_shipRealtimeNavLayer = null;
                    m_bOnce = true;
                }

                // Flips only after one of the two branches completes. The no-position return and
                // exceptions caught by the outer catch skip it.
                m_bConnected = !m_bConnected;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Drives the pressed state of the button.
        /// </summary>
        public override bool Checked
        {
            get { return m_bConnected; }
        }
        /// <summary>
        /// Returns null until the first successful connect, and again after a disconnect.
        /// </summary>
        public static RealtimeNavLayerClass getShipRealtimeNavLayer()
        {
            return m_shipRealtimeNavLayer;
        }
        
        private void OnShipRealtimeNavItemAdded(object sender, RealtimeNavItemEventArgs args)
        {
            // Null event data ends the handler with no redraw.
            if (null == args) return;

            m_point.X = args.mapX;
            m_point.Y = args.mapY;
            m_trail = args.trail;

            // Without an invalid area or point, nothing is invalidated or repainted.
            if ((null == m_invalidArea) || (null == m_point)) return;

            m_invalidArea.Add(m_point);
            // Uses the ship layer's geography-phase cache, and InvalidateEx widens the area by
            // m_trail, so a larger trail value repaints more of the surroundings.
            short cacheID = m_hookHelper.ActiveView.get_ScreenCacheID(esriViewDrawPhase.esriViewGeography, m_shipRealtimeNavLayer);
            m_invalidArea.InvalidateEx(cacheID, m_trail);
            // Forces the invalidated area to paint now.
            m_hookHelper.ActiveView.ScreenDisplay.UpdateWindow();
        }

        private void OnShipRealtimeNavItemsUpdated(object sender, RealtimeNavItemEventArgs args)
        {
            // Repaints the ship layer's geography phase across the whole current extent.
            m_hookHelper.ActiveView.PartialRefresh(
                esriViewDrawPhase.esriViewGeography, 
                m_shipRealtimeNavLayer, 
                m_hookHelper.ActiveView.Extent);
        }

        /// <summary>
        /// Runs for any deleted RealtimeNavLayerClass, ship or not. While connected, it disconnects
        /// and drops the held ship layer and resets m_bOnce; otherwise it does nothing.
        /// </summary>
        private void OnItemDeleted(Object Item)
        {
            if (Item is RealtimeNavLayerClass)
            {
                if (m_bConnected && null != m_shipRealtimeNavLayer)
                {
                    m_bConnected = false;
                    m_shipRealtimeNavLayer.Disconnect();
                    m_shipRealtimeNavLayer = null;
                    m_bOnce = true;
                }
            }
        }
    }
}
