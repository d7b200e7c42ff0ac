/*
 * Tests three stored features against the real per-user stores: the job history's cap, order,
 * change events and success lookup; the Run-key entry that starts the agent with Windows; and the
 * browser policy lists written for two browsers. Each check reads back through a fresh instance or
 * straight from the registry, so it sees what was stored rather than what is held in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using WebPrintAgent.Models;
using WebPrintAgent.Services;
using Xunit;

namespace WebPrintAgent.Tests
{
    public class HistoryStartupPolicyTests
    {
        [Fact]
        public void HistoryKeepsThe500NewestFirstAcrossARestart()
        {
            // Built through TestHost so the history lives in the run's temporary data folder; the
            // host constructor has already cleared it once.
            JobHistoryService history = new TestHost().History;
            int changes = 0;
            // Counts Changed events: one for the Clear below plus one per Add gives 1 + 502 = 503
            // at the assertion.
            history.Changed += delegate { changes++; };
            history.Clear();
            // 502 jobs, two more than the 500 the history is expected to keep; only the last one,
            // job-501, succeeds.
            for (int i = 0; i < 502; i++)
                history.Add(new PrintJob { RequestId = "job-" + i, Status = i == 501 ? "SUCCESS" : "FAILED", CreatedAt = DateTime.Now });

            // A new instance reloads from storage, so this checks persistence: newest first puts
            // job-501 at the head, job-0 and job-1 are dropped and job-2 is last.
            List<PrintJob> jobs = new JobHistoryService().GetAll();
            Assert.Equal(500, jobs.Count);
            Assert.Equal("job-501", jobs.First().RequestId);
            Assert.Equal("job-2", jobs.Last().RequestId);
            Assert.Equal(503, changes);
            // HasSucceeded is expected to match the id without regard to case, and to be false for
            // a job stored as FAILED.
            Assert.True(history.HasSucceeded("JOB-501"));
            Assert.False(history.HasSucceeded("job-500"));

            // Clear is expected to persist and to raise one more Changed event, 504 in total.
            history.Clear();
            Assert.Empty(new JobHistoryService().GetAll());
            Assert.Equal(504, changes);
        }

        [Fact]
        public void StartupValueIsSetAndRemoved()
        {
            // Reads the raw Run value: the executable path in double quotes under the name
            // WebPrintAgent; turning the option off must delete the value, not blank it.
            StartupManager.SetRunAtStartup(true);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Equal("\"" + Application.ExecutablePath + "\"", key.GetValue("WebPrintAgent"));

            StartupManager.SetRunAtStartup(false);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Null(key.GetValue("WebPrintAgent"));
        }

        /// <summary>
        /// Returns a policy list as sorted "name=value" strings, or null when the subkey does not
        /// exist, which is how removal is checked.
        /// </summary>
        private static string[] PolicyValues(string browser, string list)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(browser + "\\" + list))
                return key == null ? null : key.GetValueNames().OrderBy(x => x).Select(x => x + "=" + key.GetValue(x)).ToArray();
        }

        [Fact]
        public void BrowserPolicyWritesBothBrowsersListsAndRemovesThem()
        {
            // The list mixes a trailing slash, a path, a duplicate without a slash and an extra
            // origin; the expected result is two origins with path and slash stripped and the
            // duplicate collapsed.
            AppSettings settings = new AppSettings { AutoConfigureBrowserAccess = true, AllowedOrigins = new List<string> { "https://a.example.com/", "http://b.test:8080/x", "https://a.example.com", "https://old.example.com" } };
            BrowserAccessPolicyService.Apply(settings);
            // Removing the fourth origin and applying again checks that an entry written by the
            // first Apply is not left behind.
            settings.AllowedOrigins.RemoveAt(3);
            BrowserAccessPolicyResult result = BrowserAccessPolicyService.Apply(settings);

            Assert.True(result.Success);
            Assert.Contains("khởi động lại", result.Message);
            // Both browsers and both list names get the same entries, with value names numbered
            // from 1.
            foreach (string browser in new[] { @"Software\Policies\Google\Chrome", @"Software\Policies\Microsoft\Edge" })
                foreach (string list in new[] { "InsecurePrivateNetworkRequestsAllowedForUrls", "LocalNetworkAccessAllowedForUrls" })
                    Assert.Equal(new[] { "1=https://a.example.com", "2=http://b.test:8080" }, PolicyValues(browser, list));

            // Turning the option off is expected to delete the list subkeys entirely, so
            // PolicyValues returns null.
            settings.AutoConfigureBrowserAccess = false;
            BrowserAccessPolicyService.Apply(settings);
            Assert.Null(PolicyValues(@"Software\Policies\Google\Chrome", "LocalNetworkAccessAllowedForUrls"));
            Assert.Null(PolicyValues(@"Software\Policies\Microsoft\Edge", "InsecurePrivateNetworkRequestsAllowedForUrls"));
        }
    }
}
