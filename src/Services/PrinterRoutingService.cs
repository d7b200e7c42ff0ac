using System;
using System.Linq;
using WebPrintAgent.Models;

namespace WebPrintAgent.Services
{
    /// <summary>
    /// Resolves a print request to an enabled route: by RouteCode when one is given, else the
    /// default route of its PrinterType, else the first enabled route of that type.
    /// </summary>
    public class PrinterRoutingService
    {
        private readonly Func<AppSettings> _settingsAccessor;

        public PrinterRoutingService(Func<AppSettings> settingsAccessor)
        {
            _settingsAccessor = settingsAccessor;
        }

        public PrinterRoute Resolve(PrintRequest request)
        {
            var routes = (_settingsAccessor().Routes ?? new System.Collections.Generic.List<PrinterRoute>()).Where(x => x.IsEnabled).ToList();
            PrinterRoute route;
            if (!string.IsNullOrWhiteSpace(request.RouteCode))
            {
                route = routes.FirstOrDefault(x => string.Equals(x.RouteCode, request.RouteCode.Trim(), StringComparison.OrdinalIgnoreCase));
                if (route == null)
                    throw new InvalidOperationException("Không tìm thấy RouteCode '" + request.RouteCode + "' đang bật.");
            }
            else
            {
                var ofType = routes.Where(x => string.Equals(x.PrinterType, (request.PrinterType ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                route = ofType.FirstOrDefault(x => x.IsDefault) ?? ofType.FirstOrDefault();
                if (route == null)
                    throw new InvalidOperationException("Không có route đang bật cho PrinterType '" + request.PrinterType + "'.");
            }

            EnsurePrinterChosen(route);
            return route;
        }

        /// <summary>
        /// A route with no WindowsPrinterName (the seeded standard routes start so) can't print.
        /// </summary>
        public static void EnsurePrinterChosen(PrinterRoute route)
        {
            if (string.IsNullOrWhiteSpace(route.WindowsPrinterName))
                throw new InvalidOperationException("Route '" + route.RouteCode + "' chưa chọn máy in. Hãy chọn máy in trong \"Định tuyến in\".");
        }
    }
}
