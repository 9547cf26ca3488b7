/*
 * Builds the Setup window in code as a three-column table of label, editor and optional extra
 * control, and fills every editor from Properties.Settings.Default. Edits go back to the settings
 * only on OK, which saves them, raises OnRealtimeNavItemsUpdated and hides the window. Connect
 * saves the host:port text and starts DataFeedThread with it; Disconnect stops the thread. While
 * the window is visible, a WinForms timer refreshes the latest-fix label from PositionSingleton at
 * the saved update rate. Cancel reloads the settings to discard edits, and the close box only
 * hides the window, so getInstance builds a new one only after disposal.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ArcMapNav
{
    /// <summary>
    /// The Setup Window: connects the navigation feed, shows its latest ship and ROV fix and edits
    /// the settings. One instance is shared; closing hides it for the next getInstance.
    /// </summary>
    public class SetupDlg : Form
    {
        private static SetupDlg m_instance = null;
        private static readonly object padlock = new object();

        private TableLayoutPanel m_table;
        private TextBox m_feedText;
        private Label m_readout;
        private NumericUpDown m_updateRate, m_shipSize, m_rovSize, m_shipWidth, m_rovWidth, m_shipTrail, m_rovTrail;
        private Button m_shipColor, m_rovColor;
        private TextBox m_markpointDir;
        private CheckBox m_makeComment;
        private ComboBox m_centeringVehicle;
        /// <summary>
        /// This is System.Windows.Forms.Timer, so Tick runs on the UI thread and ShowReadout can
        /// set the label directly.
        /// </summary>
        private Timer m_readoutTimer;

        // Raised when OK saves the settings, so the live layers repaint with them.
        public event RealtimeNavItemsUpdated OnRealtimeNavItemsUpdated;

        public static SetupDlg getInstance()
        {
            lock (padlock)
            {
                // A disposed form cannot be shown again, so it is replaced. A hidden one is
                // returned as it is, including edits left after closing it with the close box.
                if (m_instance == null || m_instance.IsDisposed)
                {
                    m_instance = new SetupDlg();
                }
                return m_instance;
            }
        }

        private SetupDlg()
        {
            InitializeComponent();
            // LoadSettings must follow InitializeComponent, because it fills controls that
            // InitializeComponent creates.
            LoadSettings();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Every row adds exactly three controls, so the three-column table fills row by row. The
        /// VisibleChanged handler rereads updateRate each time the window shows or hides and clamps
        /// it to at least one second: a rate of 5 gives a 5000 ms interval, and 0 gives 1000 ms.
        /// Hiding disables the timer.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "ArcMapNav Setup";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_table = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            Controls.Add(m_table);

            m_feedText = new TextBox { Name = "feedText", Width = 160 };
            Button connect = new Button { Name = "connectButton", Text = "Connect" };
            Button disconnect = new Button { Name = "disconnectButton", Text = "Disconnect" };
            connect.Click += OnConnect;
            disconnect.Click += OnDisconnect;
            AddRow("Nav server (host:port)", m_feedText, connect);
            m_readout = new Label { Name = "readout", AutoSize = true };
            AddRow("Latest fix", m_readout, disconnect);

            m_updateRate = AddNumber("updateRate", "Update rate (s)", 1, 3600, 0);
            m_shipColor = AddColor("shipColor", "Ship colour");
            m_shipSize = AddNumber("shipSize", "Ship size", 1, 100, 1);
            m_shipWidth = AddNumber("shipWidth", "Ship line width", 1, 20, 0);
            m_shipTrail = AddNumber("shipTrail", "Ship trail (min)", 0, 1440, 1);
            m_rovColor = AddColor("rovColor", "ROV colour");
            m_rovSize = AddNumber("rovSize", "ROV size", 1, 100, 1);
            m_rovWidth = AddNumber("rovWidth", "ROV line width", 1, 20, 0);
            m_rovTrail = AddNumber("rovTrail", "ROV trail (min)", 0, 1440, 1);
            m_markpointDir = new TextBox { Name = "markpointDir", Width = 160 };
            AddRow("Markpoint folder", m_markpointDir, null);
            m_makeComment = new CheckBox { Name = "makeComment", Text = "Ask for a comment", AutoSize = true };
            AddRow("Markpoint comment", m_makeComment, null);
            m_centeringVehicle = new ComboBox { Name = "centeringVehicle", DropDownStyle = ComboBoxStyle.DropDownList };
            m_centeringVehicle.Items.AddRange(new object[] { "Ship", "ROV" });
            AddRow("Centering vehicle", m_centeringVehicle, null);

            Button ok = new Button { Name = "okButton", Text = "OK" };
            Button cancel = new Button { Name = "cancelButton", Text = "Cancel" };
            ok.Click += OnOK;
            cancel.Click += delegate { LoadSettings(); Hide(); };
            AddRow("", ok, cancel);

            m_readoutTimer = new Timer();
            m_readoutTimer.Tick += delegate { ShowReadout(); };
            VisibleChanged += delegate
            {
                m_readoutTimer.Interval = Math.Max(1, Properties.Settings.Default.updateRate) * 1000;
                m_readoutTimer.Enabled = Visible;
                ShowReadout();
            };
            FormClosing += OnFormClosing;
        }
        #endregion

        private void AddRow(string label, Control control, Control extra)
        {
            m_table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            m_table.Controls.Add(control);
            // A blank Label fills the third cell when there is no extra control, so the next row's
            // label still lands in the first column.
            m_table.Controls.Add(extra ?? new Label());
        }

        private NumericUpDown AddNumber(string name, string label, int min, int max, int decimals)
        {
            // Minimum and Maximum are fixed here. LoadSettings later throws
            // ArgumentOutOfRangeException for a saved value outside them, for example an
            // updateRate of 0, and that exception leaves the constructor.
            NumericUpDown number = new NumericUpDown { Name = name, Minimum = min, Maximum = max, DecimalPlaces = decimals };
            AddRow(label, number, null);
            return number;
        }

        private Button AddColor(string name, string label)
        {
            Button button = new Button { Name = name, Text = "..." };
            button.Click += delegate
            {
                // The dialog opens on the button's current colour. A chosen colour lives only in
                // BackColor until OK copies it into the settings.
                using (ColorDialog dialog = new ColorDialog { Color = button.BackColor })
                {
                    if (dialog.ShowDialog() == DialogResult.OK) button.BackColor = dialog.Color;
                }
            };
            AddRow(label, button, null);
            return button;
        }

        private void LoadSettings()
        {
            Properties.Settings s = Properties.Settings.Default;
            m_feedText.Text = s.navServer;
            m_updateRate.Value = s.updateRate;
            m_shipColor.BackColor = s.shipColor;
            // Sizes and trails are double settings while NumericUpDown holds decimals, hence the
            // casts. The int settings for widths and update rate convert implicitly.
            m_shipSize.Value = (decimal)s.shipSize;
            m_shipWidth.Value = s.shipWidth;
            m_shipTrail.Value = (decimal)s.shipTrail;
            m_rovColor.BackColor = s.rovColor;
            m_rovSize.Value = (decimal)s.rovSize;
            m_rovWidth.Value = s.rovWidth;
            m_rovTrail.Value = (decimal)s.rovTrail;
            m_markpointDir.Text = s.markpointDir;
            m_makeComment.Checked = s.makeComment;
            // Only the saved strings "Ship" and "ROV" match an entry. If nothing ends up selected,
            // OK casts a null SelectedItem and saves centeringVehicle as null.
            m_centeringVehicle.SelectedItem = s.centeringVehicle;
        }

        private void ShowReadout()
        {
            PositionSingleton p = PositionSingleton.Instance;
            // Names print as empty and coordinates as 0 until the feed writes a fix. Doubles use
            // the current culture's default format, so a comma-decimal locale shows values such as
            // 12,5.
            m_readout.Text = "Ship " + p.ShipName + ": " + p.ShipLat + ", " + p.ShipLon +
                "\nROV " + p.RovName + ": " + p.RovLat + ", " + p.RovLon;
        }

        private void OnConnect(object sender, EventArgs e)
        {
            try
            {
                // The text is saved before the thread starts, so it is kept even if startThread
                // throws. Any error is only traced, and the user sees nothing.
                Properties.Settings.Default.navServer = m_feedText.Text;
                Properties.Settings.Default.Save();
                DataFeedThread.startThread(m_feedText.Text);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void OnDisconnect(object sender, EventArgs e)
        {
            DataFeedThread.stopThread();
        }

        private void OnOK(object sender, EventArgs e)
        {
            Properties.Settings s = Properties.Settings.Default;
            s.navServer = m_feedText.Text;
            // Casting a decimal to int truncates, but the rate and width editors have zero decimal
            // places, so no fraction is lost.
            s.updateRate = (int)m_updateRate.Value;
            s.shipColor = m_shipColor.BackColor;
            s.shipSize = (double)m_shipSize.Value;
            s.shipWidth = (int)m_shipWidth.Value;
            s.shipTrail = (double)m_shipTrail.Value;
            s.rovColor = m_rovColor.BackColor;
            s.rovSize = (double)m_rovSize.Value;
            s.rovWidth = (int)m_rovWidth.Value;
            s.rovTrail = (double)m_rovTrail.Value;
            s.markpointDir = m_markpointDir.Text;
            s.makeComment = m_makeComment.Checked;
            s.centeringVehicle = (string)m_centeringVehicle.SelectedItem;
            // Save runs before the event, so handlers that read Properties.Settings.Default
            // already see the new values. The event arguments are passed as null.
            s.Save();
            if (OnRealtimeNavItemsUpdated != null)
            {
                OnRealtimeNavItemsUpdated(this, null);
            }
            Hide();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close is cancelled and turned into a hide, which keeps the single
            // instance alive. Other reasons, such as Windows shutting down, still close and
            // dispose the form, and getInstance then builds a new one.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
