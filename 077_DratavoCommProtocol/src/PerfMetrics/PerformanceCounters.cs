using System;
using System.Diagnostics;

namespace Dratavo.TelnoNex.PerfMetrics
{
    /// <summary>
    /// A set of Windows performance counters in one category. Where the counters cannot be created
    /// (another OS, no rights to create the category) the set stays disabled and derived classes
    /// skip their updates.
    /// </summary>
    public abstract class PerformanceCounters
    {
        protected PerformanceCounter[] _counters;

        public string CategoryName { get; set; }

        public bool Enabled { get; private set; }

        public abstract bool Start();

        /// <summary>
        /// Creates the category when missing and opens one writable counter per entry (name, type,
        /// help text), in the given order.
        /// </summary>
        protected bool Start(Tuple<string, PerformanceCounterType, string>[] counters)
        {
            try
            {
                if (!PerformanceCounterCategory.Exists(CategoryName))
                {
                    var data = new CounterCreationDataCollection();
                    foreach (var counter in counters)
                    {
                        data.Add(new CounterCreationData(counter.Item1, counter.Item3, counter.Item2));
                    }
                    PerformanceCounterCategory.Create(CategoryName, CategoryName, PerformanceCounterCategoryType.SingleInstance, data);
                }

                var opened = new PerformanceCounter[counters.Length];
                for (int i = 0; i < counters.Length; i++)
                {
                    opened[i] = new PerformanceCounter(CategoryName, counters[i].Item1, false) { RawValue = 0 };
                }
                _counters = opened;
                Enabled = true;
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is InvalidOperationException || ex is UnauthorizedAccessException || ex is System.ComponentModel.Win32Exception)
            {
                Dratavo.Comm.Log.Info($"Performance counters {CategoryName} not available: {ex.Message}");
                Enabled = false;
            }
            return Enabled;
        }

        public void Stop()
        {
            Enabled = false;
            if (_counters != null)
            {
                foreach (var counter in _counters)
                {
                    counter.Dispose();
                }
                _counters = null;
            }
        }
    }
}
