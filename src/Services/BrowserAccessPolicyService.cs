using System.Collections.Generic;
using Microsoft.Win32;
using WebPrintAgent.Infrastructure;
using WebPrintAgent.Models;

namespace WebPrintAgent.Services
{
    public class BrowserAccessPolicyResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Writes the allowed origins into the Chrome and Edge user policies that let a web page
    /// reach a server on this machine, or removes those lists when auto-configuration is off.
    /// </summary>
    public static class BrowserAccessPolicyService
    {
        public static readonly string[] BrowserKeys = { @"Software\Policies\Google\Chrome", @"Software\Policies\Microsoft\Edge" };
        public static readonly string[] PolicyLists = { "InsecurePrivateNetworkRequestsAllowedForUrls", "LocalNetworkAccessAllowedForUrls" };

        public static BrowserAccessPolicyResult Apply(AppSettings settings)
        {
            List<string> origins = OriginUtility.NormalizeOriginRules(settings.AllowedOrigins);
            foreach (string browserKey in BrowserKeys)
            {
                foreach (string list in PolicyLists)
                {
                    // The list written before is removed first, so a dropped origin does not stay.
                    Registry.CurrentUser.DeleteSubKeyTree(browserKey + "\\" + list, false);
                    if (!settings.AutoConfigureBrowserAccess)
                        continue;
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(browserKey + "\\" + list))
                    {
                        for (int i = 0; i < origins.Count; i++)
                            key.SetValue((i + 1).ToString(), origins[i]);
                    }
                }
            }

            return new BrowserAccessPolicyResult
            {
                Success = true,
                Message = settings.AutoConfigureBrowserAccess
                    ? "Đã cấu hình quyền truy cập Local API cho Chrome/Edge với " + origins.Count + " origin. Hãy khởi động lại trình duyệt để áp dụng."
                    : "Đã gỡ cấu hình quyền truy cập Local API khỏi Chrome/Edge. Hãy khởi động lại trình duyệt để áp dụng."
            };
        }
    }
}
