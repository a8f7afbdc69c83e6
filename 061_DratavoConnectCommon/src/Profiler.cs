/*
 * Records labelled checkpoints against one stopwatch and formats them on a single line. Each value
 * is the cumulative milliseconds since the last Restart or StartNew, which also clears earlier
 * checkpoints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Dratavo.Connect.Common
{
    public class Profiler
    {
        private List<(string, long)> profiles = new List<(string, long)>();
        /// <summary>
        /// The constructor does not start this stopwatch, so a Profiler made with new and never
        /// restarted records 0 for every checkpoint.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        public void Restart()
        {
            profiles.Clear();
            stopwatch.Restart();
        }

        public static Profiler StartNew()
        {
            var profiler = new Profiler();
            profiler.Restart();
            return profiler;
        }

        public void CheckPoint(String label)
        {
            long elapsed = stopwatch.ElapsedMilliseconds;
            profiles.Add((label, elapsed));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Profile: ");
            foreach (var p in profiles)
            {
                sb.Append($"{p.Item1}:{p.Item2} ");
            }
            return sb.ToString();
        }
    }
}
