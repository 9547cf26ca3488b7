/*
 * A toolbar command that shows the one shared Setup window. Each click fetches
 * SetupDlg.getInstance, shows it modelessly and brings it to the front. ArcMap therefore stays
 * usable while the window is open, and repeated clicks reuse the same window until it is disposed.
 * The COM register and unregister functions add the class to the ArcMap and controls command
 * categories, and remove it, keyed by its CLSID.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;

namespace ArcMapNav
{
    /// <summary>
    /// Command that opens the Setup Window without blocking ArcMap.
    /// </summary>
    [Guid("3d171200-82fc-4d80-9ae9-90d9b0554b14")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcMapNav.SetupCmd")]
    [ComVisible(true)]
    public sealed class SetupCmd : BaseCommand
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

        #region ArcGIS Component Category Registrar generated code
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces are literal, giving HKEY_CLASSES_ROOT\CLSID\{guid} for both
            // registrars.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
            ControlsCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
            ControlsCommands.Unregister(regKey);
        }

        #endregion
        #endregion

        private IApplication m_application;

        public SetupCmd()
        {
            m_category = "ArcMapNav";
            m_caption = "Setup";
            m_message = "Setup";
            m_toolTip = "Setup";
            m_name = m_category + "_" + m_caption;

            try
            {
                //Load the button image from the solution assembly.
                string bitmapResourceName = GetType().Name + ".bmp";
                // Bitmap(Type, string) reads the embedded resource SetupCmd.bmp from the type's
                // namespace.
                m_bitmap = new Bitmap(GetType(), bitmapResourceName);
            }
            catch (Exception ex)
            {
                // A missing image is only traced. The command is still created, without an icon.
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }

        public override void OnCreate(object hook)
        {
            // m_application is null when the hook is not an IApplication. OnClick never uses it,
            // so the command behaves the same either way.
            m_application = hook as IApplication;
        }

        public override void OnClick()
        {
            // Show rather than ShowDialog keeps the window modeless. Activate brings an already
            // visible window to the front. Both getInstance calls return the same object unless
            // the form is disposed in between.
            SetupDlg.getInstance().Show();
            SetupDlg.getInstance().Activate();
        }
    }
}
