/*
 * Stores the agent's AppSettings as JSON in a per-user folder under local application data. On
 * first run the file is seeded from a template next to the executable, or else from a
 * default-constructed object. Load and Save both pass the object through Normalize. Normalize
 * fills in blank or out-of-range values, runs the version-gated upgrades and adds the standard
 * printer routes. Load catches every exception itself: on failure it backs up the existing file
 * and returns fresh defaults.
 */
using System;
using System.IO;
using System.Linq;
using WebPrintAgent.Models;
using WebPrintAgent.Services;

namespace WebPrintAgent.Infrastructure
{
    public class AppSettingsStore
    {
        /// <summary>
        /// Created on demand by Load and Save rather than by the constructor, so constructing the
        /// store touches no disk.
        /// </summary>
        private readonly string _folder;
        private readonly string _settingsFile;
        private readonly string _templateFile;

        public AppSettingsStore()
        {
            _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WebPrintAgent");
            _settingsFile = Path.Combine(_folder, "appsettings.json");
            // Read-only seed; it is copied only when no settings file exists yet.
            _templateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.template.json");
        }

        public string SettingsFilePath => _settingsFile;

        public AppSettings Load()
        {
            try
            {
                Directory.CreateDirectory(_folder);

                // A copied template is not trusted as-is; it still flows through Normalize below.
                // The Save branch writes defaults that Normalize has already upgraded to version 6
                // with the standard routes.
                if (!File.Exists(_settingsFile))
                {
                    if (File.Exists(_templateFile))
                        File.Copy(_templateFile, _settingsFile, true);
                    else
                        Save(new AppSettings());
                }

                string json = File.ReadAllText(_settingsFile);
                // JSON that deserializes to null (for example the literal null) is replaced by
                // defaults before normalizing.
                AppSettings settings = JsonHelper.Deserialize<AppSettings>(json) ?? new AppSettings();
                Normalize(settings);
                return settings;
            }
            catch
            {
                // A file that can't be read is copied aside first, so a later save of these
                // defaults does not lose the user's settings.
                try { File.Copy(_settingsFile, _settingsFile + ".bak", true); } catch { }
                // These defaults skip Normalize, so they carry SettingsVersion 5 and no routes
                // until the next Save normalizes them.
                return new AppSettings();
            }
        }

        /// <summary>
        /// Normalize mutates the caller's object before it is written, so the caller sees the same
        /// cleaned values that reach the file.
        /// </summary>
        public void Save(AppSettings settings)
        {
            Normalize(settings);
            Directory.CreateDirectory(_folder);
            File.WriteAllText(_settingsFile, JsonHelper.Serialize(settings));
        }

        /// <summary>
        /// Upgrades run in ascending order and each raises SettingsVersion, so running Normalize
        /// again is harmless. A version 2 file gets browser access forced off, then moves to 3, 5
        /// and finally 6 with routes added. Range checks reset bad values: LocalPort 0 or 70000
        /// becomes 18181.
        /// </summary>
        private static void Normalize(AppSettings settings)
        {
            if (settings.SettingsVersion < 3)
            {
                settings.AutoConfigureBrowserAccess = false;
                settings.SettingsVersion = 3;
            }

            if (settings.SettingsVersion < 5)
            {
                settings.SettingsVersion = 5;
            }

            if (string.IsNullOrWhiteSpace(settings.ApplicationName))
                settings.ApplicationName = "Enterprise Web Print Agent";

            if (string.IsNullOrWhiteSpace(settings.CompanyName))
                settings.CompanyName = "YOUR COMPANY";

            if (settings.LocalPort <= 0 || settings.LocalPort > 65535)
                settings.LocalPort = 18181;

            if (settings.MaxRequestSizeMb <= 0)
                settings.MaxRequestSizeMb = 20;

            if (settings.NetworkScanTimeoutMs <= 0)
                settings.NetworkScanTimeoutMs = 250;

            if (settings.NetworkScanMaxHosts <= 0)
                settings.NetworkScanMaxHosts = 254;

            if (settings.NetworkScanRanges == null)
                settings.NetworkScanRanges = new System.Collections.Generic.List<string>();

            if (settings.AllowedOrigins == null)
                settings.AllowedOrigins = new System.Collections.Generic.List<string>();

            // Replaces the list with a trimmed, deduplicated copy, dropping blank entries.
            settings.AllowedOrigins = OriginUtility.NormalizeOriginRules(settings.AllowedOrigins);

            if (settings.Routes == null)
                settings.Routes = new System.Collections.Generic.List<PrinterRoute>();

            // Standard routes are added only while crossing into version 6. A user who later
            // deletes one will not see it come back, because the version is then already 6.
            if (settings.SettingsVersion < 6)
            {
                EnsureStandardRoutes(settings);
                settings.SettingsVersion = 6;
            }

            // Runs on every load and save, including routes just added above.
            foreach (var r in settings.Routes)
            {
                PrintProfilePresetService.NormalizeRoute(r);
            }
        }

        private static void EnsureStandardRoutes(AppSettings settings)
        {
            AddStandardRoute(settings, "LABEL_SIMPLE", "Mã vạch, tem dán đơn", "LABEL", "LABEL_40X30");
            AddStandardRoute(settings, "LABEL_DOUBLE", "Mã vạch đôi", "LABEL", "LABEL_70X22");
            AddStandardRoute(settings, "RECEIPT_K80", "Hóa đơn, báo chế biến k80", "RECEIPT", "RECEIPT_80MM");
            AddStandardRoute(settings, "RECEIPT_K58", "Hóa đơn, báo chế biến k58", "RECEIPT", "RECEIPT_58MM");
            AddStandardRoute(settings, "A5_PORTRAIT", "Hóa đơn A5 PORTRAIT", "A5", "A5_PORTRAIT");
            AddStandardRoute(settings, "A5_LANDSCAPE", "Hóa đơn A5 LANDSCAPE", "A5", "A5_LANDSCAPE");
            AddStandardRoute(settings, "A4_PORTRAIT", "Hóa đơn A4 PORTRAIT", "A4", "A4_PORTRAIT");
            AddStandardRoute(settings, "A4_LANDSCAPE", "Hóa đơn A4 LANDSCAPE", "A4", "A4_LANDSCAPE");
        }

        /// <summary>
        /// Skips any code that already exists, compared ignoring case, so a user's customized route
        /// with that code is kept unchanged. The new route is filled by the named preset before
        /// being appended.
        /// </summary>
        private static void AddStandardRoute(AppSettings settings, string routeCode, string displayName, string printerType, string preset)
        {
            if (settings.Routes.Any(x => string.Equals(x.RouteCode, routeCode, StringComparison.OrdinalIgnoreCase)))
                return;

            var route = new PrinterRoute
            {
                RouteCode = routeCode,
                DisplayName = displayName,
                PrinterType = printerType,
                WindowsPrinterName = string.Empty,
                DefaultCopies = 1,
                IsDefault = false,
                IsEnabled = true
            };

            PrintProfilePresetService.ApplyPreset(route, preset);
            settings.Routes.Add(route);
        }
    }
}
