/*
 * Stores and reads lists in Quartz job data as comma-joined strings. For example, the values 3, 7
 * and 12 are stored as "3,7,12" and read back as the same three values.
 */
using Quartz;
using Dratavo.Utilities.Extensions;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    public static class JobExtensions
    {
        public static JobBuilder UsingJobData(this JobBuilder builder, string key, IEnumerable<int> value)
        {
            return builder.UsingJobData(key, value.Select(c=>c.ToString()).Join(","));
        }
		
		public static IEnumerable<T> GetEnumerable<T>(this JobDataMap jobDataMap, string key)
		{
			// Empty entries are removed, so an empty stored string yields an empty sequence rather
			// than one empty item.
			var strings = jobDataMap.GetString(key).Split(new []{','}, StringSplitOptions.RemoveEmptyEntries);
			if (typeof(T) == typeof(string))
			{
				return (IEnumerable<T>)strings.ToList();
			}

			if (typeof(T) == typeof(int))
			{
				// Parsing is deferred: a bad entry throws FormatException only when the sequence
				// is enumerated, and each enumeration parses the entries again.
				return (IEnumerable<T>)strings.Select(int.Parse);
			}

			// Only string and int are supported, checked when the method is called rather than
			// when the result is enumerated.
			throw new NotSupportedException($"Type {typeof(T).Name} is not supported");
		}

		public static void AddEnumerable<T>(this JobDataMap jobDataMap, string key, IEnumerable<T> value)
		{
			jobDataMap.Add(key, value.Select(c=>c.ToString()).Join(","));
		}
	}
}
