/*
 * Scales the thread pool's current minimum and maximum worker and completion-port thread counts by
 * optional multipliers and logs the values before and after. Maximums are handled before minimums,
 * and any exception is logged instead of thrown, so the caller continues with whatever settings
 * took effect.
 */
using System.Reflection;
using System.Threading;
using Serilog;

namespace Dratavo.IoT.Common
{
    public class ThreadPoolHelper
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public static void ConfigureThreadPool(int? minMultiplier, int? maxMultiplier)
        {
            try
            {
                ThreadPool.GetMinThreads(out var minWt, out var minCpt);
                ThreadPool.GetMaxThreads(out var maxWt, out var maxCpt);
                Log.Information(
                    "Threadpool worker threads: {WorkerThreads} - {Maxwt}  completion port threads: {CompletionPortThreads} - {Maxcpt}",
                    minWt,
                    maxWt,
                    minCpt,
                    maxCpt);

                if (maxMultiplier is not null)
                {
                    var maximumWt = maxWt * maxMultiplier.Value;
                    var maximumCpt = maxCpt * maxMultiplier.Value;
                    // Maximums are only ever raised: with 100 workers and 50 ports, multiplier 2
                    // sets 200 and 100, while a multiplier of 1 or less changes nothing.
                    if (maximumWt > maxWt || maximumCpt > maxCpt)
                    {
                        Log.Information(
                            "Threadpool maximum multiplier is {MaxMultiplier}. Overriding maximums to {NewWt} / {NewCpt} ...",
                            maxMultiplier,
                            maximumWt,
                            maximumCpt);
                        if (!ThreadPool.SetMaxThreads(maximumWt, maximumCpt))
                        {
                            Log.Error("Threadpool minimum override failed!");
                        }
                    }
                }

                if (minMultiplier is not null)
                {
                    // if the multiplier would either set sub-optimal threadpool values, or values that cannot be set, correct those issues
                    var minimumWt = minWt * minMultiplier.Value;
                    var minimumCpt = minCpt * minMultiplier.Value;

                    Log.Information(
                        "Threadpool minimum multiplier is {MinMultiplier}. Overriding minimums to {NewWt} / {NewCpt} ...",
                        minMultiplier.Value,
                        minimumWt,
                        minimumCpt);

                    // SetMinThreads fails when a minimum exceeds the maximum, so the maximum is
                    // first raised to the new minimum; the comparison uses the maxima read at the
                    // start, not any value set above. With 8 workers and multiplier 4 against a
                    // maximum of 100, the maximum is left alone.
                    if (minimumWt > maxWt || minimumCpt > maxCpt)
                    {
                        ThreadPool.SetMaxThreads(minimumWt, minimumCpt);
                    }

                    if (!ThreadPool.SetMinThreads(minimumWt, minimumCpt))
                    {
                        Log.Error("Threadpool maximum override failed!"); // this message only indicates that satisfying the new minimums would cause problems
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e, "configuring threadpool");
            }
        }
    }
}
