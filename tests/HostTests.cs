/*
 * Exercises the add-in's command wiring and its setup dialog inside the test host's MxApplication.
 * The first test loads the toolbar's commands through Host.LoadCommands and checks their order,
 * assembly and readiness. The second drives SetupCmd's dialog controls by name, confirms that OK
 * saves each setting, then connects and disconnects a Feed through the same dialog. The settings
 * are reset at the end because Properties.Settings.Default is shared with the other tests.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.SystemUI;
using Xunit;

namespace ArcMapNav.Tests
{
    public class HostTests
    {
        [Fact]
        public void ToolbarItemsResolveToSixCommandsThatAcceptTheApplication()
        {
            // Builds each toolbar item and hands it the application, in the way the host does on
            // load.
            var commands = Host.LoadCommands(typeof(ArcMapNavToolbar).Assembly, new MxApplication());

            // The order follows the toolbar's items. Reading each ProgId attribute checks the COM
            // identity rather than the .NET type name.
            Assert.Equal(new[] { "ArcMapNav.SetupCmd", "ArcMapNav.AddROVRealtimeNavLayer", "ArcMapNav.AddShipRealtimeNavLayer",
                "ArcMapNav.MakeMarkpointTool", "ArcMapNav.RangeBearingTool", "ArcMapNav.CenterMarkTool" },
                commands.Select(c => ((ProgIdAttribute)c.GetType().GetCustomAttributes(typeof(ProgIdAttribute), false)[0]).Value));
            Assert.All(commands, c => Assert.Equal(typeof(ArcMapNavToolbar).Assembly, c.GetType().Assembly));
            Assert.All(commands, c => Assert.True(c.Enabled));
            Assert.All(commands, c => Assert.NotNull(c.Bitmap));
            // Two of the six are tools that take mouse input; the other four are plain commands.
            Assert.Equal(2, commands.OfType<ITool>().Count());
        }

        [Fact]
        public void SetupSavesSettingsOnOkAndConnectsTheFeed()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // getInstance returns one shared dialog, so this handler and the control values stay
            // on it after the test.
            SetupDlg dialog = SetupDlg.getInstance();
            bool updated = false;
            dialog.OnRealtimeNavItemsUpdated += (s, e) => updated = true;
            try
            {
                // OnClick returns with the dialog still showing, which lets the test fill its
                // controls.
                new SetupCmd().OnClick();
                Assert.True(dialog.Visible);
                Dialogs.Find<NumericUpDown>(dialog, "shipSize").Value = 14;
                Dialogs.Find<NumericUpDown>(dialog, "rovTrail").Value = 12;
                Dialogs.Find<TextBox>(dialog, "markpointDir").Text = "/tmp/marks";
                Dialogs.Find<CheckBox>(dialog, "makeComment").Checked = true;
                Dialogs.Find<ComboBox>(dialog, "centeringVehicle").SelectedItem = "ROV";
                // OK is expected to raise OnRealtimeNavItemsUpdated, copy every control into the
                // settings and hide the dialog.
                Dialogs.Find<Button>(dialog, "okButton").PerformClick();

                Assert.True(updated);
                Assert.False(dialog.Visible);
                Assert.Equal(14.0, settings.shipSize);
                Assert.Equal(12.0, settings.rovTrail);
                Assert.Equal("/tmp/marks", settings.markpointDir);
                Assert.True(settings.makeComment);
                Assert.Equal("ROV", settings.centeringVehicle);

                using (Feed feed = new Feed("SHIP,SHIP_ESECS,ROV_MODE",
                    "WF,1765634400,DIVE,30.0,-122.7,0,0,0,0,92.5,0,0,0,1765634398,29.98,-122.11,10000,45.5"))
                {
                    // Shown again because OK hid it, and PerformClick does nothing on a button
                    // that cannot be selected.
                    dialog.Show();
                    Dialogs.Find<TextBox>(dialog, "feedText").Text = feed.ConnectionString;
                    // Connect is expected to start the feed on the typed address and store that
                    // address as navServer.
                    Dialogs.Find<Button>(dialog, "connectButton").PerformClick();
                    Feed.WaitFor(() => PositionSingleton.Instance.ShipLon == -122.7);
                    Assert.Equal(feed.ConnectionString, settings.navServer);

                    Dialogs.Find<Button>(dialog, "disconnectButton").PerformClick();
                    // After the disconnect, ShipLon is cleared and left alone for a while. If the
                    // feed were still running, the record's -122.7 would come back.
                    PositionSingleton.Instance.ShipLon = 0;
                    System.Threading.Thread.Sleep(2500);
                    Assert.Equal(0, PositionSingleton.Instance.ShipLon);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the shared dialog and the settings do not
                // leak into other tests.
                dialog.Hide();
                settings.Reset();
            }
        }
    }
}
