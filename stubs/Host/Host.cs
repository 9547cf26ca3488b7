// Host example: stands in for ArcMap, the host program, and does its part for the plug-in only.
// It registers the plug-in as regasm would, loads the toolbars registered under MxCommandBars,
// creates each item by its ProgId, calls OnCreate with the application, and shows a window with
// the tool strip, a map area whose mouse events go to the current tool, a status bar and the
// map's layer names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;

public class Host : Form
{
    /// <summary>
    /// The group flag is dropped, so no separators are drawn between item groups as ArcMap draws
    /// them.
    /// </summary>
    private class ItemDef : IItemDef { public string ID { get; set; } public bool Group { set { } } }

    /// <summary>Registers the plug-in's types, then creates the items of its registered toolbars.</summary>
    public static List<ICommand> LoadCommands(Assembly plugin, IApplication application)
    {
        foreach (Type type in plugin.GetTypes())
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (method.IsDefined(typeof(ComRegisterFunctionAttribute), false)) method.Invoke(null, new object[] { type });

        List<ICommand> commands = new List<ICommand>();
        List<string> toolbars;
        if (!ComponentCategories.Keys.TryGetValue("MxCommandBars", out toolbars)) return commands;
        foreach (string key in toolbars)
        {
            Guid clsid = new Guid(key.Substring(key.LastIndexOf('{')));
            IToolBarDef toolbar = (IToolBarDef)Activator.CreateInstance(plugin.GetTypes().First(t => t.GUID == clsid));
            for (int pos = 0; pos < toolbar.ItemCount; pos++)
            {
                ItemDef item = new ItemDef();
                toolbar.GetItemInfo(pos, item);
                Type type = plugin.GetTypes().FirstOrDefault(t =>
                    t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == item.ID));
                if (type == null)
                {
                    Console.WriteLine("No class for " + item.ID);
                    continue;
                }
                ICommand command = (ICommand)Activator.CreateInstance(type);
                command.OnCreate(application);
                commands.Add(command);
            }
        }
        return commands;
    }

    private readonly MxApplication m_application = new MxApplication();
    private readonly Map m_map;
    private readonly ToolStrip m_toolStrip = new ToolStrip();
    private readonly Panel m_mapArea = new Panel { Dock = DockStyle.Fill, BackColor = System.Drawing.Color.White };
    private readonly ListBox m_layerNames = new ListBox { Dock = DockStyle.Right, Width = 220 };
    private readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel();
    private readonly Dictionary<ToolStripButton, ICommand> m_buttons = new Dictionary<ToolStripButton, ICommand>();
    private ITool m_currentTool;

    public Host()
    {
        Text = "ArcMap (host example)";
        Width = 1250;
        Height = 700;
        m_map = (Map)((IMxDocument)m_application.Document).FocusMap;
        StatusStrip statusStrip = new StatusStrip();
        statusStrip.Items.Add(m_status);
        Controls.Add(m_mapArea);
        Controls.Add(m_layerNames);
        Controls.Add(m_toolStrip);
        Controls.Add(statusStrip);

        ((StatusBarClass)m_application.StatusBar).MessageChanged += (pane, message) => OnUi(() => m_status.Text = message);
        m_map.LayersChanged += () => OnUi(ShowLayers);
        m_mapArea.Resize += delegate { FitDevice(); };
        Load += delegate { FitDevice(); };
        // The Shift argument is always 0 here, so tools never see the Shift, Ctrl or Alt state
        // that ArcMap passes as a bit mask.
        m_mapArea.MouseDown += (s, e) => { if (m_currentTool != null) m_currentTool.OnMouseDown(ButtonOf(e), 0, e.X, e.Y); };
        m_mapArea.MouseMove += (s, e) => { if (m_currentTool != null) m_currentTool.OnMouseMove(ButtonOf(e), 0, e.X, e.Y); };
        m_mapArea.MouseUp += (s, e) => { if (m_currentTool != null) m_currentTool.OnMouseUp(ButtonOf(e), 0, e.X, e.Y); };

        foreach (ICommand command in LoadCommands(Assembly.Load("ArcMapNav"), m_application))
        {
            ToolStripButton button = new ToolStripButton(command.Caption, command.Bitmap);
            button.Click += delegate { OnButton(command); };
            m_buttons[button] = command;
            m_toolStrip.Items.Add(button);
        }
        Timer stateTimer = new Timer { Interval = 250, Enabled = true };
        stateTimer.Tick += delegate { ShowButtonStates(); };
    }

    /// <summary>The display transformation's device frame is the map area in pixels.</summary>
    private void FitDevice()
    {
        DisplayTransformationClass transformation = (DisplayTransformationClass)m_map.ScreenDisplay.DisplayTransformation;
        transformation.DeviceWidth = Math.Max(1, m_mapArea.Width);
        transformation.DeviceHeight = Math.Max(1, m_mapArea.Height);
    }

    private static int ButtonOf(MouseEventArgs e)
    {
        // The middle button arrives as 0 here, while ArcMap reports it as 4.
        return e.Button == MouseButtons.Left ? 1 : e.Button == MouseButtons.Right ? 2 : 0;
    }

    private void OnButton(ICommand command)
    {
        // A tool's OnClick is never called here, while ArcMap calls it when the tool is chosen.
        ITool tool = command as ITool;
        if (tool != null)
        {
            // The result of Deactivate is ignored, so a tool cannot refuse to give way as it can
            // in ArcMap.
            if (m_currentTool != null && m_currentTool != tool) m_currentTool.Deactivate();
            m_currentTool = tool;
            m_mapArea.Cursor = tool.Cursor ?? Cursors.Default;
        }
        else
        {
            command.OnClick();
        }
        ShowButtonStates();
    }

    private void ShowButtonStates()
    {
        foreach (KeyValuePair<ToolStripButton, ICommand> pair in m_buttons)
        {
            pair.Key.Checked = pair.Value.Checked || pair.Value == m_currentTool;
            pair.Key.Enabled = pair.Value.Enabled;
        }
    }

    private void ShowLayers()
    {
        m_layerNames.Items.Clear();
        IEnumLayer layers = m_map.get_Layers();
        for (ILayer layer = layers.Next(); layer != null; layer = layers.Next()) m_layerNames.Items.Add(layer.Name);
    }

    private void OnUi(Action action)
    {
        if (IsHandleCreated) BeginInvoke(action); else action();
    }

    [STAThread]
    public static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new Host());
    }
}
