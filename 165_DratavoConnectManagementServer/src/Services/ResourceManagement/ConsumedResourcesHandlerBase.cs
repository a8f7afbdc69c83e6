/*
 * Base for disposable consumed-resource handles: Dispose runs the subclass's ProcessDisposing at
 * most once, and it logs and rethrows any failure. The finalizer logs an error and calls Dispose
 * for a handle that was never disposed, then swallows the exception.
 */
using System;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

internal abstract class ConsumedResourcesHandlerBase : IConsumedResources
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private bool disposed;
    protected abstract string Information { get; }

    ~ConsumedResourcesHandlerBase()
    {
        if (!disposed)
        {
            Log.Error("Lost resource dependent process is detected; {S}", Information);
            try
            {
                Dispose();
            }
            catch (Exception)
            {
                // Already logged by Dispose; an exception must not leave the finalizer thread.
            }
        }
    }

    #region IConsumedResources

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        // The flag is set before ProcessDisposing runs, so a handle whose handler throws still
        // counts as disposed and the finalizer does not try it again.
        disposed = true;
        try
        {
            ProcessDisposing();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to call a handler for  a resources dependent process; {S}", Information);
            throw;
        }
    }

    #endregion

    protected abstract void ProcessDisposing();
}
