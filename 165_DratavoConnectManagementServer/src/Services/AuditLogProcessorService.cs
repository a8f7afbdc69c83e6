/*
 * Queues audit events in memory and writes them to the database on a background task, so callers
 * never wait for the insert. UseConfig turns the pipeline on or off. Enabling creates a new
 * unbounded channel, a new token source and one consumer loop. LogEvent enqueues only while
 * IsEnabled reports true. Disabling or disposing completes the channel writer. Config and the
 * enabled flag are read and written under ConfigLock.
 */
#pragma warning disable
using Microsoft.EntityFrameworkCore;

using Serilog;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.Database.AuditLogging;

namespace Dratavo.Connect.ManagementServer.Services;

public class AuditLogProcessorService : IAuditLogProcessorService, IDisposable
{
    /// <summary>
    /// Pause before the next read after a failed insert, so a database that keeps failing is
    /// retried about every five seconds instead of in a tight loop.
    /// </summary>
    private const int LogRetryIntervalMs = 5000;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Only IsEnabled and UseConfig take this lock, and the channel write in LogEvent happens
    /// outside it.
    /// </summary>
    private ReaderWriterLockSlim ConfigLock { get; } = new();

    public AuditLogProcessorService(IAuditLoggingDatabaseService auditLoggingDatabaseService)
    {
        AuditLoggingDatabaseService = auditLoggingDatabaseService;
    }

    private IAuditLoggingDatabaseService AuditLoggingDatabaseService { get; }

    private CancellationTokenSource CancellationTokenSource { get; set; }

    private AuditLogConfig Config { get; set; }

    /// <summary>
    /// Each entry pairs an event with its targets, and the targets are stored as passed, so a lazy
    /// sequence is enumerated only when the consumer inserts it.
    /// </summary>
    private Channel<(AuditLogEvent Log, IEnumerable<AuditTarget> Targets)> LogBuffer { get; set; }

    public void Initialize(AuditLogConfig config)
    {
        UseConfig(config);
    }

    private async Task ProcessLogEventBufferAsync(CancellationToken cancellationToken)
    {
        try
        {
            Log.Debug("Start processing audit log buffer...");
            // The loop ends normally once the writer is completed and every queued item has been
            // read, and by cancellation when the token fires.
            while (await LogBuffer.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                var log = await LogBuffer.Reader.ReadAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    await AuditLoggingDatabaseService.InsertLogAsync(log.Log, log.Targets).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception when inserting audit log event");
                    // A failed entry goes to the back of the queue, so order changes. With A and B
                    // queued and A failing, B is tried next and A after it, each after the delay.
                    await LogBuffer.Writer.WriteAsync(log, cancellationToken).ConfigureAwait(false);
                    await Task.Delay(LogRetryIntervalMs, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        catch (OperationCanceledException)
        {
            //end of the process
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception processing audit log event buffer");
        }
        finally
        {
            Log.Debug("Audit log buffer processing task is completed");
        }
    }

    public void UseConfig(AuditLogConfig config)
    {
        ConfigLock.EnterWriteLock();
        try
        {
            // Only a change of Enabled gets past this point. A config with the same flag but other
            // values is not stored. On the first call Config is null, so null never equals false
            // and a disabling config is still stored.
            if (Config?.Enabled == config.Enabled)
            {
                return;
            }

            Config = config;
            Log.Information("Updated AuditLoggingService config with enabled={ConfigEnabled}", config.Enabled);

            if (config.Enabled)
            {
                // SingleReader matches the single consumer task started below.
                var options = new UnboundedChannelOptions { SingleReader = true };
                LogBuffer = Channel.CreateUnbounded<(AuditLogEvent, IEnumerable<AuditTarget>)>(options);
                CancellationTokenSource = new CancellationTokenSource();
                _ = Task.Run(async () => await ProcessLogEventBufferAsync(CancellationTokenSource.Token).ConfigureAwait(false));
            }
            else
            {
                Log.Debug("Stopping audit log buffer processing");
                // Completing the writer makes LogEvent's TryWrite fail. Cancelling then stops the
                // consumer, even if items are still queued.
                LogBuffer?.Writer.TryComplete();
                CancellationTokenSource?.Cancel();
                CancellationTokenSource?.Dispose();
            }
        }
        finally
        {
            ConfigLock.ExitWriteLock();
        }
    }

    public void Dispose()
    {
        Log.Debug("Stopping audit log buffer processing, flushing logs in buffer");
        // Unlike disabling, this does not cancel the token, so the consumer can still read what is
        // already queued before WaitToReadAsync returns false.
        LogBuffer?.Writer.TryComplete();
        CancellationTokenSource?.Dispose();
    }

    public bool BufferIsEmpty => !LogBuffer.Reader.TryPeek(out var _);

    public bool IsEnabled()
    {
        ConfigLock.EnterReadLock();
        try
        {
            return Config?.Enabled == true;
        }
        finally
        {
            ConfigLock.ExitReadLock();
        }
    }

    public void LogEvent(AuditLogEvent logEvent, IEnumerable<AuditTarget> targets)
    {
        // TryWrite on an unbounded channel fails only after the writer is completed. When
        // disabled, the event is dropped without an error.
        if (IsEnabled() && !LogBuffer.Writer.TryWrite((logEvent, targets)))
        {
            Log.Error("Audit log buffer is closed");
        }
    }

    public void LogEvent(AuditLogEvent logEvent, params AuditTarget[] targets)
    {
        LogEvent(logEvent, (IEnumerable<AuditTarget>)targets);
    }
}
