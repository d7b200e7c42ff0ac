/*
 * Checks settings persistence and the main window's start-up through the real store and form, both
 * of which write appsettings.json in the TestHost data folder. The store test covers default
 * settings created on first load, a save-and-reload round trip, and a stored port that is out of
 * range. The form test reads private controls by reflection to check the start page, a rejected
 * save and where the exit button sits.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WebPrintAgent.Infrastructure;
using WebPrintAgent.Models;
using WebPrintAgent.UI;
using Xunit;

namespace WebPrintAgent.Tests
{
    public class SettingsAndStartTests
    {
        private static readonly string SettingsFile = Path.Combine(TestHost.DataFolder, "appsettings.json");

        [Fact]
        public void SettingsRoundTripThroughTheStore()
        {
            // Deleting the file first makes Load create the defaults, eight routes, and write them
            // to disk.
            File.Delete(SettingsFile);
            AppSettingsStore store = new AppSettingsStore();
            AppSettings first = store.Load();
            Assert.True(File.Exists(SettingsFile));
            Assert.Equal(8, first.Routes.Count);

            first.ApiKey = "changed-key";
            first.Routes[2].WindowsPrinterName = "XP-80C";
            store.Save(first);
            AppSettings again = new AppSettingsStore().Load();
            Assert.Equal("changed-key", again.ApiKey);
            Assert.Equal("XP-80C", again.Routes[2].WindowsPrinterName);
            Assert.Equal(8, again.Routes.Count);

            // Patches the saved JSON to port 70000, which is above 65535; the reload must give
            // 18181 again.
            File.WriteAllText(SettingsFile, File.ReadAllText(SettingsFile).Replace("\"LocalPort\":18181", "\"LocalPort\":70000"));
            Assert.Equal(18181, new AppSettingsStore().Load().LocalPort);
        }

        [Fact]
        public void MainFormStartsOnTheDashboardAndWritesTheSettings()
        {
            File.Delete(SettingsFile);
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Label title = (Label)Field(form, "_lblTitle");
                Panel dashboard = (Panel)Field(form, "_pageDashboard");
                Assert.Equal("Tổng quan", title.Text);
                Assert.True(dashboard.Visible);
                Assert.True(File.Exists(SettingsFile));

                // A save that the check rejects leaves the live settings, which the API reads, as they were.
                ((Button)Field(form, "_btnNavSettings")).PerformClick();
                ((TextBox)Field(form, "_txtApiKey")).Text = " ";
                // The rejected save brings up another form that would keep PerformClick from
                // returning; this timer closes every open form other than the main one.
                Timer closeWarning = new Timer { Interval = 300 };
                closeWarning.Tick += delegate { foreach (Form open in Application.OpenForms.Cast<Form>().Where(x => x != form).ToList()) open.Close(); };
                closeWarning.Start();
                ((Button)Field(form, "_btnSaveSettings")).PerformClick();
                closeWarning.Stop();
                Assert.Equal("CHANGE-ME-PRINT-AGENT-KEY", ((AppSettings)Field(form, "_settings")).ApiKey);

                Button exit = (Button)Field(form, "_btnExit");
                // The exit button's bounds must lie inside its parent's client area.
                Assert.True(exit.Parent.ClientRectangle.Contains(exit.Bounds), "Nút Thoát nằm ngoài sidebar: " + exit.Bounds);
                exit.PerformClick();
            }
        }

        private static object Field(MainForm form, string name)
        {
            // Reads a private instance field by name; if the field is renamed, GetField returns
            // null and this line throws NullReferenceException.
            return typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
