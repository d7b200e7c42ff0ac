/*
 * Turns run-at-login on or off by writing or deleting the WebPrintAgent value, holding the quoted
 * executable path, under the current user's Run key.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace WebPrintAgent.Services
{
    /// <summary>
    /// Run-at-startup through the current user's Run key.
    /// </summary>
    public static class StartupManager
    {
        public const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public const string ValueName = "WebPrintAgent";

        public static void SetRunAtStartup(bool enabled)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
            {
                // Quotes keep a path with spaces whole; deleting with false does nothing when the
                // value is absent.
                if (enabled)
                    key.SetValue(ValueName, "\"" + Application.ExecutablePath + "\"");
                else
                    key.DeleteValue(ValueName, false);
            }
        }
    }
}
