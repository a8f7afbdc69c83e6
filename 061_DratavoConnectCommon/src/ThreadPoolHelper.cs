/*
 * Multiplies the thread pool's worker and completion-port thread limits by optional factors, after
 * logging the current minimums and maximums. Maximums are adjusted before minimums, a null factor
 * leaves its bound alone, and any exception is logged instead of reaching the caller.
 */
using System;
using System.Reflection;
using System.Threading;

using Serilog;

namespace Dratavo.Connect.Common;

public class ThreadPoolHelper
{
    public static void ConfigureThreadPool(int? minMultiplier, int? maxMultiplier)
    {
        try
        {
            ThreadPool.GetMinThreads(out var wtMin, out var cptMin);
            ThreadPool.GetMaxThreads(out var wtMax, out var cptMax);
            Log.Information("Threadpool worker threads: {WorkerThreads} - {Maxwt}  completion port threads: {CompletionPortThreads} - {Maxcpt}", wtMin, wtMax, cptMin, cptMax);


            if (maxMultiplier != null)
            {
                // Maximums are only ever raised. A factor of 2 on a maximum of 1000 requests 2000,
                // while a factor of 1 or less fails the check and skips the call.
                var newWt = wtMax * maxMultiplier.Value;
                var newCpt = cptMax * maxMultiplier.Value;
                if (newWt > wtMax || newCpt > cptMax)
                {
                    Log.Information("Threadpool maximum multiplier is {MaxMultiplier}. Overriding maximums to {NewWt} / {NewCpt} ...", maxMultiplier, newWt, newCpt);
                    if (!ThreadPool.SetMaxThreads(newWt, newCpt))
                    {
                        Log.Error("Threadpool maximum override failed!");
                    }
                }
            }

            if (minMultiplier != null)
            {
                var newWt = wtMin * minMultiplier.Value;
                var newCpt = cptMin * minMultiplier.Value;
                Log.Information("Threadpool minimum multiplier is {MinMultiplier}. Overriding minimums to {NewWt} / {NewCpt} ...", minMultiplier.Value, newWt, newCpt);
                // SetMinThreads rejects minimums above the current maximums, so the maximums are
                // lifted to match first. This check uses the maximums read at entry, not any
                // raised above.
                if (newWt > wtMax || newCpt > cptMax)
                {
                    ThreadPool.SetMaxThreads(newWt, newCpt);
                }
                if (!ThreadPool.SetMinThreads(newWt, newCpt))
                {
                    Log.Error("Threadpool minimum override failed!");
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "configuring threadpool");
        }
    }

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
}
