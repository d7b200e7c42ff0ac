/*
 * Defines named print layouts and writes them onto a PrinterRoute. Each known preset code sets
 * paper dimensions, content width, margins, scale, orientation and print flags, while any other
 * code only fills in missing scale, orientation and engine values. GuessPreset maps a free-text
 * printer type to a preset code. NormalizeRoute ties these together: it clamps out-of-range
 * numbers, limits the HTML engine to two accepted codes, applies a guessed preset when the route
 * has no preset or no paper width, and finally derives a content width if one is still missing.
 * All members are static, and the class keeps no state beyond its constant codes.
 */
using System;
using System.Collections.Generic;
using WebPrintAgent.Models;

namespace WebPrintAgent.Services
{
    /// <summary>
    /// Every method here accepts a null route or null strings without throwing, and changes the
    /// route passed in rather than returning a copy.
    /// </summary>
    public static class PrintProfilePresetService
    {
        /// <summary>
        /// Preset codes are upper case because ApplyPreset trims and upper-cases its input before
        /// matching it against these values, so "a4_portrait " also selects A4Portrait.
        /// </summary>
        public const string A4Portrait = "A4_PORTRAIT";
        public const string A4Landscape = "A4_LANDSCAPE";
        public const string A5Portrait = "A5_PORTRAIT";
        public const string A5Landscape = "A5_LANDSCAPE";
        public const string Receipt80 = "RECEIPT_80MM";
        public const string Receipt58 = "RECEIPT_58MM";
        public const string Label70x22 = "LABEL_70X22";
        public const string Label40x30 = "LABEL_40X30";
        public const string Label100x50 = "LABEL_100X50";
        public const string Custom = "CUSTOM";
        /// <summary>
        /// Only these two engine codes survive NormalizeRoute; any other value, blank or not, is
        /// replaced by HtmlEngineEdgeNative.
        /// </summary>
        public const string HtmlEngineEdgeNative = "EDGE_NATIVE";
        public const string HtmlEngineRasterHq = "RASTER_HQ";

        /// <summary>
        /// Builds a new list on every call, so callers may change it freely. It holds the ten
        /// preset codes, Custom included, and leaves out the two engine codes.
        /// </summary>
        public static IList<string> GetPresetNames()
        {
            return new List<string>
            {
                A4Portrait,
                A4Landscape,
                A5Portrait,
                A5Landscape,
                Receipt80,
                Receipt58,
                Label70x22,
                Label40x30,
                Label100x50,
                Custom
            };
        }

        /// <summary>
        /// Matching uses the whole trimmed, upper-cased string, so " pos " gives Receipt80 but
        /// "POS-80" falls through to A4Portrait. Null, empty and any unmatched type also give
        /// A4Portrait, and the result is never Custom or any receipt or label size other than
        /// Receipt80 and Label100x50.
        /// </summary>
        public static string GuessPreset(string printerType)
        {
            var normalized = (printerType ?? string.Empty).Trim().ToUpperInvariant();
            if (normalized == "RECEIPT" || normalized == "POS" || normalized == "BILL")
                return Receipt80;

            if (normalized == "LABEL")
                return Label100x50;

            if (normalized == "A5")
                return A5Portrait;

            return A4Portrait;
        }

        public static void ApplyPreset(PrinterRoute route, string preset)
        {
            if (route == null) return;

            // A blank preset becomes Custom. Any other value is stored in its normalized form even
            // when it matches no case, so an unknown code stays on the route and takes the default
            // branch.
            preset = string.IsNullOrWhiteSpace(preset)
                ? Custom
                : preset.Trim().ToUpperInvariant();

            route.PrintPreset = preset;

            switch (preset)
            {
                // Each named case overwrites every listed layout field, discarding what the route
                // held before, and turns AutoHeight off and sets the engine to EDGE_NATIVE. For
                // the A sizes, content width is paper width minus both side margins: 210 - 10 - 10
                // = 190 here, and 297 - 10 - 10 = 277 for A4 landscape.
                case A4Portrait:
                    route.PaperSize = "A4";
                    route.PaperWidthMm = 210;
                    route.ContentWidthMm = 190;
                    route.PaperHeightMm = 297;
                    route.MarginTopMm = 10;
                    route.MarginRightMm = 10;
                    route.MarginBottomMm = 10;
                    route.MarginLeftMm = 10;
                    route.ScalePercent = 100;
                    route.Orientation = "PORTRAIT";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = true;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                case A4Landscape:
                    route.PaperSize = "A4";
                    route.PaperWidthMm = 297;
                    route.ContentWidthMm = 277;
                    route.PaperHeightMm = 210;
                    route.MarginTopMm = 10;
                    route.MarginRightMm = 10;
                    route.MarginBottomMm = 10;
                    route.MarginLeftMm = 10;
                    route.ScalePercent = 100;
                    route.Orientation = "LANDSCAPE";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = true;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                case A5Portrait:
                    route.PaperSize = "A5";
                    route.PaperWidthMm = 148;
                    route.ContentWidthMm = 128;
                    route.PaperHeightMm = 210;
                    route.MarginTopMm = 10;
                    route.MarginRightMm = 10;
                    route.MarginBottomMm = 10;
                    route.MarginLeftMm = 10;
                    route.ScalePercent = 100;
                    route.Orientation = "PORTRAIT";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = true;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                case A5Landscape:
                    route.PaperSize = "A5";
                    route.PaperWidthMm = 210;
                    route.ContentWidthMm = 190;
                    route.PaperHeightMm = 148;
                    route.MarginTopMm = 10;
                    route.MarginRightMm = 10;
                    route.MarginBottomMm = 10;
                    route.MarginLeftMm = 10;
                    route.ScalePercent = 100;
                    route.Orientation = "LANDSCAPE";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = true;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                // Receipt and label presets leave PaperSize empty and turn FitToPage off. Here the
                // margins are zero, and the content width of 72 is set directly rather than
                // derived from the 80 mm width.
                case Receipt80:
                    route.PaperSize = string.Empty;
                    route.PaperWidthMm = 80;
                    route.ContentWidthMm = 72;
                    route.PaperHeightMm = 297;
                    route.MarginTopMm = 0;
                    route.MarginRightMm = 0;
                    route.MarginBottomMm = 0;
                    route.MarginLeftMm = 0;
                    route.ScalePercent = 100;
                    route.Orientation = "PORTRAIT";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = false;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                case Receipt58:
                    route.PaperSize = string.Empty;
                    route.PaperWidthMm = 58;
                    route.ContentWidthMm = 48;
                    route.PaperHeightMm = 297;
                    route.MarginTopMm = 0;
                    route.MarginRightMm = 0;
                    route.MarginBottomMm = 0;
                    route.MarginLeftMm = 0;
                    route.ScalePercent = 100;
                    route.Orientation = "PORTRAIT";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = false;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                // These numbers are set as given: a paper width of 140 and a right margin of 2 do
                // not reduce to the content width of 70 by subtracting margins.
                case Label70x22:
                    route.PaperSize = string.Empty;
                    route.PaperWidthMm = 140;
                    route.ContentWidthMm = 70;
                    route.PaperHeightMm = 40;
                    route.MarginTopMm = 0;
                    route.MarginRightMm = 2;
                    route.MarginBottomMm = 0;
                    route.MarginLeftMm = 0;
                    route.ScalePercent = 100;
                    route.Orientation = "PORTRAIT";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = false;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                case Label40x30:
                    route.PaperSize = string.Empty;
                    route.PaperWidthMm = 40;
                    route.ContentWidthMm = 40;
                    route.PaperHeightMm = 30;
                    route.MarginTopMm = 0;
                    route.MarginRightMm = 0;
                    route.MarginBottomMm = 0;
                    route.MarginLeftMm = 0;
                    route.ScalePercent = 100;
                    route.Orientation = "PORTRAIT";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = false;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                // Here 100 - 2 - 2 = 96 matches the content width, unlike the receipt presets.
                case Label100x50:
                    route.PaperSize = string.Empty;
                    route.PaperWidthMm = 100;
                    route.ContentWidthMm = 96;
                    route.PaperHeightMm = 50;
                    route.MarginTopMm = 2;
                    route.MarginRightMm = 2;
                    route.MarginBottomMm = 2;
                    route.MarginLeftMm = 2;
                    route.ScalePercent = 100;
                    route.Orientation = "PORTRAIT";
                    route.AutoHeight = false;
                    route.AutoHeightTailMm = 0;
                    route.DisableHeaderFooter = true;
                    route.PrintBackground = true;
                    route.FitToPage = false;
                    route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;

                // Custom and unknown codes keep the route's existing paper size, dimensions,
                // margins and flags. They only replace a non-positive scale, a blank orientation
                // or a blank engine.
                case Custom:
                default:
                    if (route.ScalePercent <= 0) route.ScalePercent = 100;
                    if (string.IsNullOrWhiteSpace(route.Orientation)) route.Orientation = "PORTRAIT";
                    if (string.IsNullOrWhiteSpace(route.HtmlPrintEngine)) route.HtmlPrintEngine = HtmlEngineEdgeNative;
                    break;
            }
        }

        /// <summary>
        /// Steps run in order, and the preset step can overwrite values that earlier steps have
        /// just corrected.
        /// </summary>
        public static void NormalizeRoute(PrinterRoute route)
        {
            if (route == null) return;

            // Non-positive copies and scale fall back to 1 and 100, and a negative tail becomes 0.
            // A blank orientation becomes PORTRAIT but is not upper-cased, unlike the engine.
            if (route.DefaultCopies <= 0) route.DefaultCopies = 1;
            if (route.ScalePercent <= 0) route.ScalePercent = 100;
            if (route.AutoHeightTailMm < 0) route.AutoHeightTailMm = 0;
            if (string.IsNullOrWhiteSpace(route.Orientation)) route.Orientation = "PORTRAIT";
            if (string.IsNullOrWhiteSpace(route.HtmlPrintEngine)) route.HtmlPrintEngine = HtmlEngineEdgeNative;
            // The engine is trimmed and upper-cased before the comparison, so " raster_hq "
            // becomes RASTER_HQ and is kept, while "GDI" becomes EDGE_NATIVE.
            route.HtmlPrintEngine = route.HtmlPrintEngine.Trim().ToUpperInvariant();
            if (route.HtmlPrintEngine != HtmlEngineEdgeNative && route.HtmlPrintEngine != HtmlEngineRasterHq)
                route.HtmlPrintEngine = HtmlEngineEdgeNative;

            // A preset is applied only when the route names none or has a non-positive paper
            // width; a route with any non-blank preset and a positive width keeps its layout. When
            // a preset is applied, it replaces margins, scale, orientation, flags and the engine,
            // so a RASTER_HQ engine set earlier ends up as EDGE_NATIVE.
            if (string.IsNullOrWhiteSpace(route.PrintPreset) || route.PaperWidthMm <= 0)
            {
                var guessed = GuessPreset(route.PrinterType);
                var prevSize = route.PaperSize; // keeps a name the user set, such as "A3"
                ApplyPreset(route, guessed);
                // The earlier name is restored only when the guess is A4Portrait or A5Portrait,
                // since GuessPreset returns no other code outside the receipt and label families.
                // The paper dimensions still come from the guessed preset.
                if (!string.IsNullOrWhiteSpace(prevSize) &&
                    !guessed.StartsWith("RECEIPT_", StringComparison.OrdinalIgnoreCase) &&
                    !guessed.StartsWith("LABEL_", StringComparison.OrdinalIgnoreCase))
                {
                    route.PaperSize = prevSize;
                }
            }

            // Paper width is positive here, because the branch above runs whenever it is not and
            // every named preset sets a positive width, so this fallback never yields zero or
            // less. For example, a width of 100 with margins of 5 and 5 gives 90, while a width of
            // 10 with margins of 6 and 6 gives -2, so the full 10 is used.
            if (route.ContentWidthMm <= 0)
            {
                var contentWidth = route.PaperWidthMm - route.MarginLeftMm - route.MarginRightMm;
                route.ContentWidthMm = contentWidth > 0 ? contentWidth : route.PaperWidthMm;
            }
        }
    }
}
