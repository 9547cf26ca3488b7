/*
 * A map tool that turns a left click into a markpoint. OnCreate hooks the tool into the host and
 * builds its own CenterMarkCommand on the same hook, and the tool takes that command's enabled
 * state. Each left mouse-down converts the clicked pixel to a map point through the active view's
 * display transformation and hands it to CenterMarkCommand.makeMarkpoint. OnCreate must run before
 * the first click, because both fields stay null until then. The COM functions add the class to
 * the ArcMap and controls command categories, and remove it again, keyed by its CLSID.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geometry;

namespace ArcMapNav
{
    /// <summary>
    /// Tool that makes a markpoint (MARK_SRC "USERPOINT") at the clicked map point, in the same
    /// daily markpoint file as the quick markpoint.
    /// </summary>
    [Guid("7ba56b5d-da07-49c2-990a-eef00e401092")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcMapNav.MakeMarkpointTool")]
    public sealed class MakeMarkpointTool : BaseTool
    {
        #region COM Registration Function(s)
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

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces are literal braces, so a GUID g gives the key
            // HKEY_CLASSES_ROOT\CLSID\{g}, which both category registrars receive.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
            ControlsCommands.Register(regKey);
        }

        /// <summary>
        /// Builds the same key as ArcGISCategoryRegistration, so unregistering addresses the same
        /// CLSID entry.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
            ControlsCommands.Unregister(regKey);
        }
        #endregion

        private IHookHelper m_hookHelper = null;
        // Makes the markpoint with the quick markpoint's own steps.
        private CenterMarkCommand m_centerMark = null;

        /// <summary>
        /// m_name becomes "ArcMapNav_Make Markpoint". Category and caption are joined with an
        /// underscore.
        /// </summary>
        public MakeMarkpointTool()
        {
            m_category = "ArcMapNav";
            m_caption = "Make Markpoint";
            m_message = "Make Markpoint";
            m_toolTip = "Make Markpoint";
            m_name = m_category + "_" + m_caption;
            try
            {
                // GetManifestResourceStream(Type, name) looks the name up in the type's namespace,
                // so this resolves to the embedded resource ArcMapNav.MakeMarkpointTool.bmp.
                string bitmapResourceName = GetType().Name + ".bmp";
                m_bitmap = new Bitmap(GetType().Assembly.GetManifestResourceStream(GetType(), bitmapResourceName));
                // The cursor is assigned after the bitmap. If the bitmap resource is missing or
                // unreadable, the exception skips this line, and the tool keeps BaseTool's default
                // cursor.
                m_cursor = System.Windows.Forms.Cursors.Cross;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }

        public override void OnCreate(object hook)
        {
            m_hookHelper = new HookHelperClass();
            m_hookHelper.Hook = hook;
            m_centerMark = new CenterMarkCommand();
            m_centerMark.OnCreate(hook);
            // Enabled is read only once, here. The tool keeps whatever state the command had at
            // creation.
            m_enabled = m_centerMark.Enabled;
        }

        public override void OnMouseDown(int Button, int Shift, int X, int Y)
        {
            // Only a left click makes a markpoint.
            if (Button != 1) return;
            // X and Y are pixels in the view's window. ToMapPoint turns them into map units of the
            // view's current extent before the markpoint is made.
            IPoint point = m_hookHelper.ActiveView.ScreenDisplay.DisplayTransformation.ToMapPoint(X, Y);
            m_centerMark.makeMarkpoint(point);
        }
    }
}
