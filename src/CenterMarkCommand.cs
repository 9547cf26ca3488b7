/*
 * Provides a toolbar command that records a markpoint. A click calls makeMarkpoint with no point.
 * When both the ship and ROV latitudes are nonzero and the map has layers, it finds the layer
 * named by Markpoint.constructDayMarkpointFileName and gets its feature class from the object
 * returned by Markpoint.getInstance. It then asks for a comment if the settings require one, adds
 * the markpoint and redraws that layer. The hook helper is static so that getMarkpointLayerFromMap
 * can be called without an instance, which depends on OnCreate having run at least once.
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
    [Guid("967fa996-ef60-41cf-b812-f1c30457b364")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcMapNav.CenterMarkTool")]
    public sealed class CenterMarkCommand : BaseCommand
    {
        /// <summary>
        /// Static and created by the first OnCreate; later instances only reassign its Hook, so the
        /// static lookup uses the most recent hook.
        /// </summary>
        private static IHookHelper m_hookHelper = null;
        /// <summary>
        /// Null when the hook is not an IApplication; makeMarkpoint reads the document and window
        /// handle from it.
        /// </summary>
        private IApplication m_application;
        private IScreenDisplay m_screenDisplay;

        /// <summary>
        /// Reassigned on every makeMarkpoint call and used to target the partial refresh.
        /// </summary>
        private IFeatureLayer m_markpointLayer = null;

        private Markpoint m_markpoint = null;

        private PositionSingleton m_pos;
        private ISpatialReference m_spatialRefWGS84;

        public CenterMarkCommand()
        {
            //Defining category, caption, message, toolTip and name of the command.
            m_category = "ArcMapNav";
            m_caption = "Make Quick Markpoint";
            m_message = "Make Quick Markpoint";
            m_toolTip = "Make Quick Markpoint";
            // Gives the name "ArcMapNav_Make Quick Markpoint".
            m_name = m_category + "_" + m_caption;

            try
            {
                //Load the button image from the solution assembly.
                string bitmapResourceName = GetType().Name + ".bmp";
                // Reads the bitmap as a manifest resource scoped to this type's namespace. A
                // missing resource ends in an exception that is only traced.
                m_bitmap = new Bitmap(GetType().Assembly.GetManifestResourceStream(GetType(), bitmapResourceName));
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }

        #region COM Registration Function(s)
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }
        [ComVisible(false)]
        [ComUnregisterFunction()]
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
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
            ControlsCommands.Register(regKey);
        }
        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
            ControlsCommands.Unregister(regKey);
        }

        #endregion
        #endregion

        public override void OnCreate(object hook)
        {
            m_application = hook as IApplication;
            // The command is enabled only when hosted in ArcMap; any other host leaves it
            // disabled.
            if (hook is IMxApplication)
            m_enabled = true;
            else m_enabled = false;

            if (m_hookHelper == null)
                m_hookHelper = new HookHelperClass();

            // Assign the existing hook from ArcMap to the HookHelper
            m_hookHelper.Hook = hook;
 
            m_pos = PositionSingleton.Instance;
            m_spatialRefWGS84 = OBVAREXEnvironment.getSpatialReference();
        }

        /// <summary>
        /// A click places the markpoint without an explicit point.
        /// </summary>
        public override void OnClick()
        {
            makeMarkpoint(null);
        }

        /// <summary>
        /// Adds a markpoint at the given map point, or at the centering vehicle when it is null.
        /// </summary>
        public void makeMarkpoint(IPoint point)
        {
            IMxDocument pDoc = m_application.Document as IMxDocument;
            IActiveView pActiveView = m_hookHelper.ActiveView;

            m_screenDisplay = pDoc.ActiveView.ScreenDisplay;

            // Both latitudes must be nonzero; exactly 0 in either is read as no feed, and only a
            // message is shown.
            if (0 == m_pos.ShipLat || 0 == m_pos.RovLat)
            {
                MessageBox.Show("Must have a Data Feed to make a Quick Markpoint.  Check the data feed in the Setup Window.");
            }
            else
            {
                try
                {
                    // An empty map ends the method with a message; this is its only early return.
                    if (0 == m_hookHelper.FocusMap.LayerCount)
                    {
                        MessageBox.Show("Need to have a layer on the map to make a Quick Vehicle Markpoint.  Please add a layer.");
                        return;
                    }
                    else
                    {
                        // An exception in this block is only traced, and execution continues to
                        // the lookup below.
                        m_markpointLayer = getMarkpointLayerFromMap();
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
                }

                m_markpoint = Markpoint.getInstance(m_hookHelper);
                // The lookup uses the current day's name, so a layer named for another day is not
                // used; the result is null when no layer has the name.
                m_markpointLayer = getMarkpointLayerFromMap();
                IFeatureClass fc = m_markpoint.getFeatureClass(m_markpointLayer);
                // A null feature class skips the markpoint with no message.
                if (null != fc)
                {
                    string comment = "";
                    // The makeComment setting decides whether to prompt; a cancelled dialog leaves
                    // the comment empty.
                    if (ArcMapNav.Properties.Settings.Default.makeComment)
                    {
                        IGetStringDialog strDialog = new GetStringDialog();
                        bool success = strDialog.DoModal("Markpoint Comment",
                            "Enter comment:", "", m_application.hWnd);
                        if (success)
                        {
                            comment = strDialog.Value;
                        }
                    }

                    Markpoint.addMarkpoint(fc, point, comment);
                    // Redraws only the markpoint layer within the visible extent.
                    pActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography,
                        m_markpointLayer, m_hookHelper.ActiveView.Extent);
                    // Stores the current day's markpoint file name in the shared position object
                    // after a markpoint has been added.
                    m_pos.MarkpointFileName = Markpoint.constructDayMarkpointFileName();
                }
            }


        }

        /// <summary>
        /// Scans the focus map's layers for the first one whose name equals the day's markpoint
        /// file name and returns null if none match. A matching layer that is not an IFeatureLayer
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public static IFeatureLayer getMarkpointLayerFromMap()
        {
            string markpointLayerName;

            markpointLayerName = Markpoint.constructDayMarkpointFileName();

            IEnumLayer layers = m_hookHelper.FocusMap.get_Layers();
            layers.Reset();
            IFeatureLayer featureLayer = null;
            ILayer foundLayer = layers.Next();


            while (null != foundLayer)
            {
                if (foundLayer.Name.Equals(markpointLayerName))
                {
                    featureLayer = (IFeatureLayer)foundLayer;
                    break;
                }
                foundLayer = layers.Next();
            }
            return featureLayer;
        }

       
    }
}
