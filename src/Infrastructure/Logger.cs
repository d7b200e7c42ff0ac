/*
 * Appends timestamped lines to one log file per local day under local application data, but only
 * while the settings returned by the accessor have EnableLogging on. The accessor is called on
 * every write, so turning logging on or off takes effect at once without recreating the logger.
 */
using System;
using System.IO;
using WebPrintAgent.Models;

namespace WebPrintAgent.Infrastructure
{
    public class Logger
    {
        private readonly Func<AppSettings> _settingsAccessor;
        private readonly object _sync = new object();

        public Logger(Func<AppSettings> settingsAccessor)
        {
            _settingsAccessor = settingsAccessor;
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// Every failure, including a throwing accessor or an IO error, is swallowed, so logging
        /// cannot break the caller. The lock serializes appends made through this instance. A
        /// message written at 14:05 goes into that day's yyyyMMdd.log.
        /// </summary>
        private void Write(string level, string message)
        {
            try
            {
                AppSettings settings = _settingsAccessor();
                if (settings == null || !settings.EnableLogging)
                    return;

                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WebPrintAgent", "Logs");
                Directory.CreateDirectory(folder);

                string file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log");
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine);

                lock (_sync)
                {
                    File.AppendAllText(file, line);
                }
            }
            catch
            {
            }
        }
    }
}
