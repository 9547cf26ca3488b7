// Stand-in for ArcObjects (ArcMap / ArcGIS Desktop): the system, framework, command and hook
// parts that ArcMapNav calls or implements, plus the application that ArcMap hands to OnCreate.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriDrawPhase { esriDPGeography = 1 }
    public interface UID { object Value { get; set; } }
    public class UIDClass : UID { public object Value { get; set; } }
    public interface IVariantStream { }
    public interface IPersistVariant { UID ID { get; } void Load(IVariantStream Stream); void Save(IVariantStream Stream); }
    public interface ITrackCancel { }
    public interface IClone { IClone Clone(); }
    public interface IPropertySet { void SetProperty(string Name, object Value); object GetProperty(string Name); }
    public class PropertySetClass : IPropertySet
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public void SetProperty(string Name, object Value) { m_values[Name] = Value; }
        public object GetProperty(string Name) { return m_values[Name]; }
    }
}

namespace ESRI.ArcGIS.SystemUI
{
    public interface IItemDef { string ID { set; } bool Group { set; } }
    public interface IToolBarDef { void GetItemInfo(int pos, IItemDef itemDef); string Caption { get; } string Name { get; } int ItemCount { get; } }
    public interface ICommand
    {
        string Caption { get; }
        Bitmap Bitmap { get; }
        bool Enabled { get; }
        bool Checked { get; }
        void OnCreate(object hook);
        void OnClick();
    }
    public interface ITool
    {
        Cursor Cursor { get; }
        void OnMouseDown(int Button, int Shift, int X, int Y);
        void OnMouseMove(int Button, int Shift, int X, int Y);
        void OnMouseUp(int Button, int Shift, int X, int Y);
        bool Deactivate();
    }
}

namespace ESRI.ArcGIS.ADF.BaseClasses
{
    public abstract class BaseCommand : SystemUI.ICommand
    {
        protected string m_category, m_caption, m_message, m_toolTip, m_name;
        protected Bitmap m_bitmap;
        protected bool m_enabled = true;
        public abstract void OnCreate(object hook);
        public virtual void OnClick() { }
        public virtual bool Checked { get { return false; } }
        public virtual bool Enabled { get { return m_enabled; } }
        public virtual string Caption { get { return m_caption; } }
        public Bitmap Bitmap { get { return m_bitmap; } }
    }

    public abstract class BaseTool : BaseCommand, SystemUI.ITool
    {
        protected Cursor m_cursor;
        public Cursor Cursor { get { return m_cursor; } }
        public virtual void OnMouseDown(int Button, int Shift, int X, int Y) { }
        public virtual void OnMouseMove(int Button, int Shift, int X, int Y) { }
        public virtual void OnMouseUp(int Button, int Shift, int X, int Y) { }
        public virtual bool Deactivate() { return true; }
    }
}

namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The component categories: registered class keys by category name.</summary>
    public static class ComponentCategories
    {
        public static readonly Dictionary<string, List<string>> Keys = new Dictionary<string, List<string>>();
        /// <summary>
        /// Registrations live only in this in-memory table for the life of the process, and a key
        /// is removed before it is added so that it appears once. ArcGIS registration writes the
        /// class under the category in the Windows registry.
        /// </summary>
        internal static void Set(string category, string regKey, bool add)
        {
            if (!Keys.ContainsKey(category)) Keys[category] = new List<string>();
            Keys[category].Remove(regKey);
            if (add) Keys[category].Add(regKey);
        }
    }
    public static class MxCommands
    {
        public static void Register(string regKey) { ComponentCategories.Set("MxCommands", regKey, true); }
        public static void Unregister(string regKey) { ComponentCategories.Set("MxCommands", regKey, false); }
    }
    public static class ControlsCommands
    {
        public static void Register(string regKey) { ComponentCategories.Set("ControlsCommands", regKey, true); }
        public static void Unregister(string regKey) { ComponentCategories.Set("ControlsCommands", regKey, false); }
    }
    public static class MxCommandBars
    {
        public static void Register(string regKey) { ComponentCategories.Set("MxCommandBars", regKey, true); }
        public static void Unregister(string regKey) { ComponentCategories.Set("MxCommandBars", regKey, false); }
    }
    public static class ControlsToolbars
    {
        public static void Register(string regKey) { ComponentCategories.Set("ControlsToolbars", regKey, true); }
        public static void Unregister(string regKey) { ComponentCategories.Set("ControlsToolbars", regKey, false); }
    }
}

namespace ESRI.ArcGIS.Framework
{
    public interface IDocument { }
    public interface IStatusBar { void set_Message(int pane, string Message); string get_Message(int pane); }
    public interface IApplication { IDocument Document { get; } IStatusBar StatusBar { get; } int hWnd { get; } }
    public interface IGetStringDialog { bool DoModal(string title, string prompt, string defaultValue, int hWnd); string Value { get; } }

    /// <summary>The status bar: keeps each pane's message and tells the host window.</summary>
    public class StatusBarClass : IStatusBar
    {
        private readonly Dictionary<int, string> m_messages = new Dictionary<int, string>();
        public event Action<int, string> MessageChanged;
        public void set_Message(int pane, string Message)
        {
            m_messages[pane] = Message;
            if (MessageChanged != null) MessageChanged(pane, Message);
        }
        public string get_Message(int pane) { string m; return m_messages.TryGetValue(pane, out m) ? m : null; }
    }

    /// <summary>ArcMap's string prompt: a modal form with the title, the prompt and the default text.</summary>
    public class GetStringDialog : IGetStringDialog
    {
        public string Value { get; private set; }
        /// <summary>
        /// The hWnd argument is not used, so the form is not opened over the given window as the
        /// ArcObjects dialog is.
        /// </summary>
        public bool DoModal(string title, string prompt, string defaultValue, int hWnd)
        {
            using (Form form = new Form { Text = title, Width = 320, Height = 140, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                Label label = new Label { Text = prompt, Left = 10, Top = 10, Width = 280 };
                TextBox box = new TextBox { Name = "Value", Text = defaultValue, Left = 10, Top = 32, Width = 280 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 130, Top = 62 };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 215, Top = 62 };
                form.Controls.AddRange(new Control[] { label, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                bool done = form.ShowDialog() == DialogResult.OK;
                Value = done ? box.Text : defaultValue;
                return done;
            }
        }
    }
}

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxApplication { }
    public interface IMxDocument : IDocument { IActiveView ActiveView { get; } IMap FocusMap { get; } }

    /// <summary>One map: the focus map, and the active view until another view is made active.</summary>
    public class MxDocument : IMxDocument
    {
        /// <summary>
        /// The document holds one map only, while an ArcMap document can hold several.
        /// </summary>
        private readonly Map m_map = new Map();
        public MxDocument() { ActiveView = m_map; }
        public IActiveView ActiveView { get; set; }
        public IMap FocusMap { get { return m_map; } }
    }

    /// <summary>The application ArcMap hands to OnCreate: one document whose map is the active view.</summary>
    public class MxApplication : IApplication, IMxApplication
    {
        private readonly MxDocument m_document = new MxDocument();
        private readonly StatusBarClass m_statusBar = new StatusBarClass();
        public IDocument Document { get { return m_document; } }
        public IStatusBar StatusBar { get { return m_statusBar; } }
        public int hWnd { get; set; }
    }
}

namespace ESRI.ArcGIS.Controls
{
    public interface IHookHelper { object Hook { get; set; } IActiveView ActiveView { get; } IMap FocusMap { get; } }

    /// <summary>Finds the focus map and active view of the document of the application it hooks.</summary>
    public class HookHelperClass : IHookHelper
    {
        public object Hook { get; set; }
        private ArcMapUI.IMxDocument Document
        {
            // Only an IApplication hook is understood here, so any other hook, such as a map
            // control, gives a null view and map. The ArcObjects helper also accepts controls as
            // hooks.
            get { IApplication app = Hook as IApplication; return app == null ? null : app.Document as ArcMapUI.IMxDocument; }
        }
        public IActiveView ActiveView { get { return Document == null ? null : Document.ActiveView; } }
        public IMap FocusMap { get { return Document == null ? null : Document.FocusMap; } }
    }
}
