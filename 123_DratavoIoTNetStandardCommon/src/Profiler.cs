/*
 * Records the milliseconds elapsed since the last restart at labelled checkpoints and prints them
 * on one line. Times are cumulative from Restart, not gaps between checkpoints, e.g. "Profile:
 * load:12 save:40 ".
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Dratavo.IoT.NetStandardCommon
{
    public class Profiler
    {
        private List<(string label, long elapsedMs)> profiles = new List<(string label, long elapsedMs)>();

        private Stopwatch stopwatch = new Stopwatch();

        public void Restart()
        {
            profiles.Clear();
            // Clearing and restarting together keeps labels from one run from mixing with times
            // from an earlier one.
            stopwatch.Restart();
        }

        public static Profiler StartNew()
        {
            var profiler = new Profiler();
            profiler.Restart();
            return profiler;
        }

        public void CheckPoint(string label)
        {
            long elapsedMs = stopwatch.ElapsedMilliseconds;
            profiles.Add((label, elapsedMs));
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Profile: ");

            foreach ((string label, long elapsedMs) in profiles)
            {
                // Each entry, including the last, is followed by a space.
                builder.Append($"{label}:{elapsedMs} ");
            }

            return builder.ToString();
        }
    }
}
