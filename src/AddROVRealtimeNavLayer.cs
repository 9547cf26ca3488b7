/*
 * Adds an ArcMap toolbar button that turns a live ROV track layer on the focus map on and off.
 * When the button is unchecked and PositionSingleton reports a nonzero ROV latitude, a click does
 * one of two things: it reuses an ROV RealtimeNavLayerClass already on the map, or it adds a new
 * one with redraw handlers wired to its item events. Either way it then calls Connect, and the
 * next click deletes the layer. The layer field is static, so every instance of the command and
 * getRovRealtimeNavLayer see the same current layer, or null after a disconnect. OnCreate must run
 * before OnClick because it sets up the hook, the position source, the invalid area and the
 * reusable point.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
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
    /// The fixed Guid is the CLSID that the registration helpers below use to build their registry
    /// key, so changing it registers the command under a different key.
    /// </summary>
    [Guid("fc4fd5ce-c92f-493d-8325-4afc357ea3c7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcMapNav.AddROVRealtimeNavLayer")]
    [ComVisible(true)]
    public sealed class AddROVRealtimeNavLayer : BaseCommand
    {
        #region COM Registration Function(s)
        /// <summary>
        /// Runs when the assembly is registered for COM and adds the class to the ArcGIS command
        /// categories.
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
            // The doubled braces produce literal braces, giving
            // HKEY_CLASSES_ROOT\CLSID\{fc4fd5ce-c92f-493d-8325-4afc357ea3c7}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Registering in both the Controls and ArcMap command categories lets the button
            // appear in either host.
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
        /// Wraps the hook passed to OnCreate and gives access to FocusMap and ActiveView.
        /// </summary>
        private IHookHelper m_hookHelper = null;
        /// <summary>
        /// True when the next connect must build a new layer object; it is cleared once one is
        /// built and set again on disconnect.
        /// </summary>
        private bool m_bOnce = true;
        /// <summary>
        /// Toggle state reported by Checked. It flips only at the end of an OnClick that passes the
        /// position check without an exception reaching the outer catch.
        /// </summary>
        private bool m_bConnected = false;

        /// <summary>
        /// Collects the latest ROV point so that only the screen area around it is redrawn.
        /// </summary>
        private IInvalidArea3 m_invalidArea = null;
        /// <summary>
        /// A single point object reused for every incoming nav item.
        /// </summary>
        private IPoint m_point = null;
        /// <summary>
        /// Last trail value from a nav item, passed to InvalidateEx as the dilation around the
        /// point.
        /// </summary>
        private double m_trail;
        /// <summary>
        /// Static, so all instances of this command share one current ROV layer.
        /// </summary>
        private static RealtimeNavLayerClass m_rovRealtimeNavLayer = null;

        /// <summary>
        /// Shared position source; only its RovLat is read here, as the sign of an active feed.
        /// </summary>
        private PositionSingleton m_pos;

        public AddROVRealtimeNavLayer()
        {
            //Defining category, caption, message, toolTip and name of the command.
            m_category   = "ArcMapNav";
            m_caption    = "Add ROVRealtimeNav Layer";
            m_message    = "Add ROVRealtimeNav Layer";
            m_toolTip    = "Add ROVRealtimeNav Layer";
            // Gives the name "ArcMapNav_Add ROVRealtimeNav Layer".
            m_name       = m_category + "_" + m_caption;

            try
            {
                //Load the button image from the solution assembly.
                string bitmapResourceName = GetType().Name + ".bmp";
                // Loads the embedded resource AddROVRealtimeNavLayer.bmp. If it is missing, the
                // error is only traced and the button has no image.
                m_bitmap = new Bitmap(GetType(), bitmapResourceName);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Called by the framework when the command is created. Every field used by OnClick and the
        /// handlers is set here.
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
                    // A latitude of exactly 0 counts as no ROV position yet. Only a message is
                    // shown, and m_bConnected stays false.
                    if (0 == m_pos.RovLat)
                    {
                        MessageBox.Show("Not receiving ROV position.  Have you connected to the data stream?", "Not connected");
                        return;
                    }

                    // Runs the OBVAREXEnvironment spatial reference check on the focus map before
                    // any layer is added.
                    ArcMapNav.OBVAREXEnvironment.CheckSpatialReference(m_hookHelper.FocusMap);

                    // Binds the invalid area to the current screen display so later per-item
                    // redraws target it.
                    m_invalidArea.Display = m_hookHelper.ActiveView.ScreenDisplay;
                    // A new layer is built only on the first connect or after a disconnect has set
                    // m_bOnce again.
                    if (m_bOnce)
                    {
                        m_rovRealtimeNavLayer = new RealtimeNavLayerClass("ROV");
                        m_bOnce = false;
                    }

                    // Check if ROV layer exists
                    bool rovLayerExist = false;
                    ILayer plyr = null;
                    // An empty map skips the search. Otherwise all layers are walked in order to
                    // find a RealtimeNavLayerClass whose platform type is "ROV", so an existing
                    // one is reused rather than duplicated.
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
                                if (realtimeClass.getPlatformType().Equals("ROV"))
                                {
                                    // Only the first match is taken, and it replaces the newly
                                    // built object in the static field.
                                    m_rovRealtimeNavLayer = realtimeClass;
                                    rovLayerExist = true;
                                    break;
                                }
                            }
                            plyr = layers.Next();
                        }
                    }

                    if (!rovLayerExist)
                    {
                        // The name and redraw handlers are set only when this instance is added
                        // here. A ROV layer found already on the map is connected as it is.
                        plyr = m_rovRealtimeNavLayer;
                        plyr.Name = "ROV Realtime Nav";
                        try
                        {
                            // If AddLayer or a subscription throws, the error is only traced.
                            // Connect below still runs, and the button still becomes checked.
                            m_hookHelper.FocusMap.AddLayer(plyr);
                            m_rovRealtimeNavLayer.OnRealtimeNavItemAdded += OnROVRealtimeNavItemAdded;
                            m_rovRealtimeNavLayer.OnRealtimeNavItemsUpdated += OnROVRealtimeNavItemsUpdated;
                            // Changes announced by the setup dialog also trigger a full refresh of
                            // this layer.
                            SetupDlg.getInstance().OnRealtimeNavItemsUpdated += OnROVRealtimeNavItemsUpdated;
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
                        }
                    }

                    // Connect runs for both a found layer and a newly added one.
                    m_rovRealtimeNavLayer.Connect();                    
                }
                else
                {
                    // Disconnect branch: removes the layer from the map and unhooks the setup
                    // dialog handler.
                    m_hookHelper.FocusMap.DeleteLayer(m_rovRealtimeNavLayer);
                    SetupDlg.getInstance().OnRealtimeNavItemsUpdated -= OnROVRealtimeNavItemsUpdated;
                    // Clearing the static field makes getRovRealtimeNavLayer return null, and
                    // m_bOnce forces a new layer on the next connect.
                    m_rovRealtimeNavLayer = null;
                    m_bOnce = true;
                }

                m_bConnected = !m_bConnected;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// ArcMap shows the button pressed while this is true.
        /// </summary>
        public override bool Checked
        {
            get { return m_bConnected; }
        }

        /// <summary>
        /// Static accessor for other code; it returns null before the first connect and after a
        /// disconnect.
        /// </summary>
        public static RealtimeNavLayerClass getRovRealtimeNavLayer()
        {
            return m_rovRealtimeNavLayer;
        }
        /// <summary>
        /// Redraws only around the new ROV position. The point is added to the invalid area, which
        /// is invalidated in the ROV layer's geography-phase screen cache and widened by the trail
        /// value. The window is then repainted at once.
        /// </summary>
        private void OnROVRealtimeNavItemAdded(object sender, RealtimeNavItemEventArgs args)
        {
            m_point.X = args.mapX;
            m_point.Y = args.mapY;
            m_trail = args.trail;

            m_invalidArea.Add(m_point);
            short cacheID = m_hookHelper.ActiveView.get_ScreenCacheID(esriViewDrawPhase.esriViewGeography, m_rovRealtimeNavLayer);
            m_invalidArea.InvalidateEx(cacheID, m_trail);
            // UpdateWindow paints the invalidated area immediately instead of waiting for the next
            // paint message.
            m_hookHelper.ActiveView.ScreenDisplay.UpdateWindow();
       }

        private void OnROVRealtimeNavItemsUpdated(object sender, EventArgs args)
        {
           // Full repaint of the ROV layer's geography phase over the current visible extent. It
           // serves both the layer's items-updated event and the setup dialog's event.
           m_hookHelper.ActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography, m_rovRealtimeNavLayer, m_hookHelper.ActiveView.Extent);
        }

        /// <summary>
        /// Runs when the deleted item is any RealtimeNavLayerClass, not only the ROV one. If the
        /// command is connected, it disconnects the held layer, clears it and sets m_bOnce, so the
        /// next click connects again.
        /// </summary>
        private void OnItemDeleted(Object Item)
        {
            if (Item is RealtimeNavLayerClass)
            {
                if (m_bConnected && null != m_rovRealtimeNavLayer)
                {
                    m_bConnected = false;
                    m_rovRealtimeNavLayer.Disconnect();
                    m_rovRealtimeNavLayer = null;
                    m_bOnce = true;
                }
            }
        }
    }
}
