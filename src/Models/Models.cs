/*
 * Data contracts for the agent: persisted settings with their printer routes, plus the shapes of
 * printer listings, print requests, job records, health replies and API envelopes. Every class is
 * a DataContract, so only DataMember properties are serialized. ProfileSummary is computed on read
 * and left out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WebPrintAgent.Models
{
    [DataContract]
    public class AppSettings
    {
        public AppSettings()
        {
            // Starting below 6 means a freshly built object, once the settings store normalizes
            // it, still gains the standard routes.
            SettingsVersion = 5;
            ApplicationName = "Enterprise Web Print Agent";
            CompanyName = "YOUR COMPANY";
            LogoPath = "";
            LocalPort = 18181;
            ApiKey = "CHANGE-ME-PRINT-AGENT-KEY";
            // A new settings object allows a single origin.
            AllowedOrigins = new List<string> { "https://localhost" };
            RunAtStartup = true;
            EnableLogging = false;
            ShowVirtualPrinters = false;
            AutoStartAgent = true;
            AutoConfigureBrowserAccess = false;
            MaxRequestSizeMb = 20;
            NetworkScanTimeoutMs = 250;
            NetworkScanMaxHosts = 254;
            NetworkScanRanges = new List<string>();
            Routes = new List<PrinterRoute>();
        }

        [DataMember] public int SettingsVersion { get; set; }
        [DataMember] public string ApplicationName { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public string LogoPath { get; set; }
        /// <summary>
        /// The settings store resets values outside 1–65535 to 18181.
        /// </summary>
        [DataMember] public int LocalPort { get; set; }
        [DataMember] public string ApiKey { get; set; }
        [DataMember] public List<string> AllowedOrigins { get; set; }
        [DataMember] public bool RunAtStartup { get; set; }
        [DataMember] public bool EnableLogging { get; set; }
        [DataMember] public bool ShowVirtualPrinters { get; set; }
        [DataMember] public bool AutoStartAgent { get; set; }
        [DataMember] public bool AutoConfigureBrowserAccess { get; set; }
        /// <summary>
        /// The settings store replaces zero or negative values here and in the next two properties
        /// with these same defaults.
        /// </summary>
        [DataMember] public int MaxRequestSizeMb { get; set; }
        [DataMember] public int NetworkScanTimeoutMs { get; set; }
        [DataMember] public int NetworkScanMaxHosts { get; set; }
        [DataMember] public List<string> NetworkScanRanges { get; set; }
        [DataMember] public List<PrinterRoute> Routes { get; set; }
    }

    /// <summary>
    /// A named print destination selected by RouteCode. It holds a target Windows printer plus page
    /// geometry in millimetres and rendering flags.
    /// </summary>
    [DataContract]
    public class PrinterRoute
    {
        [DataMember] public string RouteCode { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string PrinterType { get; set; }
        [DataMember] public string WindowsPrinterName { get; set; }
        /// <summary>
        /// Shown in ProfileSummary only when AutoHeight is off and width and height are not both
        /// positive.
        /// </summary>
        [DataMember] public string PaperSize { get; set; }

        [DataMember] public string PrintPreset { get; set; }
        [DataMember] public double PaperWidthMm { get; set; }
        [DataMember] public double ContentWidthMm { get; set; }
        [DataMember] public double PaperHeightMm { get; set; }
        [DataMember] public double MarginTopMm { get; set; }
        [DataMember] public double MarginRightMm { get; set; }
        [DataMember] public double MarginBottomMm { get; set; }
        [DataMember] public double MarginLeftMm { get; set; }
        [DataMember] public int ScalePercent { get; set; }
        [DataMember] public string Orientation { get; set; }
        /// <summary>
        /// When true, ProfileSummary reports the width with an automatic height and ignores
        /// PaperHeightMm.
        /// </summary>
        [DataMember] public bool AutoHeight { get; set; }
        [DataMember] public double AutoHeightTailMm { get; set; }
        [DataMember] public bool DisableHeaderFooter { get; set; }
        [DataMember] public bool PrintBackground { get; set; }
        [DataMember] public bool FitToPage { get; set; }
        [DataMember] public string HtmlPrintEngine { get; set; }

        [DataMember] public int DefaultCopies { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        [DataMember] public bool IsEnabled { get; set; }

        /// <summary>
        /// Checks run in a fixed order: auto height, then explicit size, then PaperSize, then
        /// preset and engine only. For example, PrintPreset "RECEIPT_80MM", AutoHeight true, width
        /// 80 and a blank engine give "RECEIPT_80MM | 80mm x Auto | EDGE_NATIVE". A blank preset
        /// shows "CUSTOM".
        /// </summary>
        [IgnoreDataMember]
        public string ProfileSummary
        {
            get
            {
                string preset = string.IsNullOrWhiteSpace(PrintPreset) ? "CUSTOM" : PrintPreset;
                string engine = string.IsNullOrWhiteSpace(HtmlPrintEngine) ? "EDGE_NATIVE" : HtmlPrintEngine;
                if (AutoHeight)
                    return preset + " | " + FormatMm(PaperWidthMm) + "mm x Auto | " + engine;

                if (PaperWidthMm > 0 && PaperHeightMm > 0)
                    return preset + " | " + FormatMm(PaperWidthMm) + " x " + FormatMm(PaperHeightMm) + "mm | " + engine;

                if (!string.IsNullOrWhiteSpace(PaperSize))
                    return preset + " | " + PaperSize + " | " + engine;

                return preset + " | " + engine;
            }
        }

        /// <summary>
        /// Values within 0.001 of a whole number print as integers, so 80.0004 gives "80". Others
        /// keep up to two decimals, so 57.5 gives "57.5". Both use the current culture's decimal
        /// separator.
        /// </summary>
        private static string FormatMm(double value)
        {
            if (Math.Abs(value - Math.Round(value)) < 0.001)
                return Math.Round(value).ToString("0");
            return value.ToString("0.##");
        }
    }

    [DataContract]
    public class PrinterInfo
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string PortName { get; set; }
        [DataMember] public string DriverName { get; set; }
        [DataMember] public string Status { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        [DataMember] public bool IsNetwork { get; set; }
        [DataMember] public bool IsVirtual { get; set; }
        [DataMember] public bool IsReady { get; set; }

        [DataMember] public bool IsInstalled { get; set; }
        [DataMember] public string IpAddress { get; set; }
        [DataMember] public string DiscoverySource { get; set; }
        [DataMember] public string Protocols { get; set; }
    }

    /// <summary>
    /// Carries the content in one of three fields: ContentBase64, Text or Html.
    /// </summary>
    [DataContract]
    public class PrintRequest
    {
        [DataMember] public string RequestId { get; set; }
        [DataMember] public string RouteCode { get; set; }
        [DataMember] public string PrinterType { get; set; }
        [DataMember] public string DocumentType { get; set; }
        [DataMember] public string ContentBase64 { get; set; }
        [DataMember] public string Text { get; set; }
        [DataMember] public string Html { get; set; }
        [DataMember] public string HtmlBaseUrl { get; set; }
        [DataMember] public int Copies { get; set; }
        [DataMember] public string JobName { get; set; }
    }

    [DataContract]
    public class PrintJob
    {
        [DataMember] public string RequestId { get; set; }
        [DataMember] public string RouteCode { get; set; }
        [DataMember] public string PrinterType { get; set; }
        [DataMember] public string PrinterName { get; set; }
        [DataMember] public string DocumentType { get; set; }
        [DataMember] public string Status { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// A single reply envelope for every payload type. Fail sets Data to default(T): null for
    /// reference types, zero or false for value types.
    /// </summary>
    [DataContract]
    public class ApiResponse<T>
    {
        [DataMember] public bool Success { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public T Data { get; set; }

        public static ApiResponse<T> Ok(T data, string message)
        {
            return new ApiResponse<T>
            {
                Success = true,
                Data = data,
                Message = message
            };
        }

        public static ApiResponse<T> Fail(string message)
        {
            return new ApiResponse<T>
            {
                Success = false,
                Message = message,
                Data = default(T)
            };
        }
    }

    /// <summary>
    /// Reply shape reporting the agent's identity, listening port and the server's clock.
    /// </summary>
    [DataContract]
    public class HealthInfo
    {
        [DataMember] public string Status { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string ApplicationName { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public int Port { get; set; }
        [DataMember] public DateTime ServerTime { get; set; }
    }
}
