/*
 * Defines the ArcMapNav toolbar for ArcMap and map controls. ArcGIS reads ItemCount, then calls
 * GetItemInfo for each position from 0 to ItemCount - 1. Each call copies the ProgID and group
 * flag of one entry in a fixed array into the item definition it is given.
 */
using System;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.SystemUI;

namespace ArcMapNav
{
    /// <summary>
    /// The Guid becomes the CLSID under which the toolbar is registered in both command bar
    /// categories.
    /// </summary>
    [Guid("536c0623-8999-47bc-9022-064b3f1b9352")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ArcMapNav.ArcMapNavToolbar")]
    [ComVisible(true)]

    public class ArcMapNavToolbar : IToolBarDef
    {

        /// <summary>
        /// One toolbar entry: the ProgID of the command to place and whether the entry begins a new
        /// group.
        /// </summary>
        struct ToolDef
        {
            public string itemDef;
            public bool group;
            public ToolDef(string itd, bool grp)
            {
                itemDef = itd;
                group = grp;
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
            MxCommandBars.Register(regKey);
            ControlsToolbars.Register(regKey);
        }
        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommandBars.Unregister(regKey);
            ControlsToolbars.Unregister(regKey);
        }

        #endregion
        #endregion

        /// <summary>
        /// The order here is the order on the toolbar, and every entry has group false, so no
        /// separators appear. Each string must equal a command's ProgId attribute, for example
        /// ArcMapNav.CenterMarkTool for CenterMarkCommand.
        /// </summary>
        private ToolDef[] m_toolDefs = new ToolDef[] {
            new ToolDef("ArcMapNav.SetupCmd", false),
            new ToolDef("ArcMapNav.AddROVRealtimeNavLayer", false),
            new ToolDef("ArcMapNav.AddShipRealtimeNavLayer", false),
            new ToolDef("ArcMapNav.MakeMarkpointTool", false),
            new ToolDef("ArcMapNav.RangeBearingTool", false),
            new ToolDef("ArcMapNav.CenterMarkTool", false),
        };

        public ArcMapNavToolbar ()
        {
        }

        #region IToolBarDef implementation

        /// <summary>
        /// pos indexes m_toolDefs directly with no range check, so a value outside 0 to 5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void GetItemInfo(int pos, IItemDef itemDef)
        {
            itemDef.ID = m_toolDefs[pos].itemDef;
            itemDef.Group = m_toolDefs[pos].group;
        }

        public string Caption
        { 
            // Caption is the text shown for the toolbar, and Name below is its fixed internal
            // identifier.
            get { return "ArcMapNav";} 
        }

        public string Name 
        { 
            get { return "ArcMapNavToolbar"; } 
        }
   
        /// <summary>
        /// Derived from the array, so adding an entry above changes the count with no other edit.
        /// </summary>
        public int ItemCount
        { 
            get { 
                return m_toolDefs.Length; 
            } 
        }

        #endregion
    }
}
