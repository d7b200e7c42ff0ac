using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WebPrintAgent.Infrastructure;
using WebPrintAgent.Models;

namespace WebPrintAgent.Services
{
    /// <summary>
    /// Keeps the 500 newest print jobs, newest first, in jobs.json under
    /// LocalApplicationData\WebPrintAgent. API request threads call it, so every access locks.
    /// </summary>
    public class JobHistoryService
    {
        private const int MaxJobs = 500;
        private readonly object _sync = new object();
        private readonly string _file;
        private List<PrintJob> _jobs;

        public event EventHandler Changed;

        public JobHistoryService()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WebPrintAgent");
            _file = Path.Combine(folder, "jobs.json");
            try
            {
                _jobs = File.Exists(_file) ? JsonHelper.Deserialize<List<PrintJob>>(File.ReadAllText(_file)) : null;
            }
            catch
            {
                // A damaged history file starts an empty history rather than stopping the agent.
                _jobs = null;
            }
            if (_jobs == null)
                _jobs = new List<PrintJob>();
        }

        public List<PrintJob> GetAll()
        {
            lock (_sync)
            {
                return _jobs.ToList();
            }
        }

        /// <summary>
        /// True when a job with this RequestId was already printed with SUCCESS.
        /// </summary>
        public bool HasSucceeded(string requestId)
        {
            lock (_sync)
            {
                return _jobs.Any(x => x.Status == "SUCCESS" && string.Equals(x.RequestId, requestId, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void Add(PrintJob job)
        {
            lock (_sync)
            {
                _jobs.Insert(0, job);
                if (_jobs.Count > MaxJobs)
                    _jobs.RemoveRange(MaxJobs, _jobs.Count - MaxJobs);
                Save();
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (_sync)
            {
                _jobs.Clear();
                Save();
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonHelper.Serialize(_jobs));
        }
    }
}
