/*
 * Represents a held boss lock through an open database context. Release disposes that context and
 * clears Locked under a monitor, so concurrent or repeated Release calls dispose the context at
 * most once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;

/// <summary>
/// A simple lock holder.
/// </summary>
[ExcludeFromCodeCoverage]
public class BossDbLock : IBossDbLock
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly object syncObj = new ();

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="context">db context.</param>
    /// <param name="locked">lock status.</param>
    public BossDbLock(DbContext context, bool locked)
    {
        this.context = context;
        this.Locked = locked;
    }

    /// <inheritdoc />
    public void Release()
    {
        lock (this.syncObj)
        {
            if (this.context != null)
            {
                try
                {
                    // Any exception from Dispose is logged and swallowed, so Release always ends
                    // with the context cleared and Locked false.
                    this.context.Dispose();
                }
                catch
                {
                    BossDbLock.Log.Warning("Failed to dispose context");
                }
                // Clearing the field makes later Release calls skip disposal and only set Locked
                // to false again.
                this.context = null;
            }
            Locked = false;
        }
    }

    /// <summary>
    /// DB context.
    /// </summary>
    private DbContext? context;

    /// <inheritdoc />
    public bool Locked { get; private set; }
}
