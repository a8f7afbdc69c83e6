/*
 * Records labelled checkpoints against one stopwatch and prints them on a single line. StartNew or
 * Restart clears the earlier checkpoints and resets the clock to zero. Each checkpoint stores the
 * total milliseconds since then, not the time since the previous checkpoint.
 */
using System.Diagnostics;
using System.Text;

namespace Dratavo.IoT.Common
{
    public class Profiler
    {
        public void Restart()
        {
            profiles.Clear();
            stopwatch.Restart();
        }

        public static Profiler StartNew()
        {
            var obj = new Profiler();
            obj.Restart();
            return obj;
        }

        public void CheckPoint(string label)
        {
            var milliseconds = stopwatch.ElapsedMilliseconds;
            profiles.Add((label, milliseconds));
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Profile: ");
            // Labels and times print in the order they were added, e.g. "Profile: load:12 parse:40
            // ", with a space at the end.
            foreach (var (item, item2) in profiles)
                stringBuilder.Append($"{item}:{item2} ");

            return stringBuilder.ToString();
        }

        private List<(string, long)> profiles = new List<(string, long)>();
        private Stopwatch stopwatch = new Stopwatch();
    }
}
