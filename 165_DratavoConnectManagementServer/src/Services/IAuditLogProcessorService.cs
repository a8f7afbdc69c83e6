using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;
using System.Threading.Channels;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Quartz;

using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service that logs user actions in online mode.
/// </summary>
public interface IAuditLogProcessorService : IDisposable
{
    /// <summary>
    /// Gets a value indicating whether the message buffer is empty.
    /// </summary>
    bool BufferIsEmpty { get; }

    /// <summary>
    /// Tells whether logging is active under the current configuration, so callers can skip
    /// building events when it is off.
    /// </summary>
    bool IsEnabled();

    /// <summary>
    /// Configures.
    /// </summary>
    /// <param name="config">The app settings.</param>
    void Initialize(AuditLogConfig config);

    /// <summary>
    /// Switch to a new configuration.
    /// </summary>
    /// <param name="config">The app settings.</param>
    void UseConfig(AuditLogConfig config);

    /// <summary>
    /// Logs the event.
    /// </summary>
    /// <param name="logEvent">The log event.</param>
    /// <param name="targets">The targets.</param>
    void LogEvent(AuditLogEvent logEvent, IEnumerable<AuditTarget> targets);

    /// <summary>
    /// Logs the event with no target or with the targets given one by one.
    /// </summary>
    void LogEvent(AuditLogEvent logEvent, params AuditTarget[] targets);
}
