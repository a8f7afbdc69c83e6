using System;
using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.DataStructures.AuditLogging;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// Audit log processing service.
    /// </summary>
    public interface IAuditLogProcessorService : IDisposable
    {
        /// <summary>
        /// Whether audit log processor is enabled in the config.
        /// </summary>
        bool IsEnabled();

        /// <summary>
        /// Initialize with config.
        /// </summary>
        /// <param name="config">The config to use.</param>
        void Initialize(AuditLogConfig config);

        /// <summary>
        /// Whether the audit log buffer is empty.
        /// </summary>
        bool BufferIsEmpty { get; }

        /// <summary>
        /// Update config values that can be updated in real-time.
        /// </summary>
        /// <param name="config">The config to use.</param>
        void UseConfig(AuditLogConfig config);

        /// <summary>
        /// Queue audit log event to be processed.
        /// </summary>
        /// <param name="logEvent">The audit log event to be persisted and/or logged.</param>
        /// <param name="targets">The targets to which the audit log event should be written.</param>
        void LogEvent(
            AuditLogEvent logEvent,
            IEnumerable<AuditTarget> targets);
    }
}
