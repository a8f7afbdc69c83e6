/*
 * Three helpers for the RPC layer. Deserializer turns JSON into typed objects and returns the
 * type's default instead of throwing on bad JSON. ErrorHandler runs a callback and wraps either
 * its JSON or its error in an XTSResponse. ProcessUtil builds this process's identity once and
 * caches it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using Dratavo.XTSocket.Common;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Ipc.Utils
{
    internal class Deserializer : IDeserializer
    {
        private readonly ILogger<Deserializer> logger;

        public Deserializer(ILogger<Deserializer> logger = null)
        {
            this.logger = logger ?? NullLogger<Deserializer>.Instance;
        }

        public T Try<T>(string jsonMessage)
        {
            T result = default(T);
            // Null input returns default, which is null for reference types, without logging
            // anything.
            if (jsonMessage is null) return result;

            // Only Json.NET reader and serialization errors are caught and logged; any other
            // exception reaches the caller.
            try
            {
                result = JsonConvert.DeserializeObject<T>(jsonMessage);
            }
            catch (JsonReaderException e)
            {
                this.logger.LogWarning(e, "Failed to read json");
            }
            catch (JsonSerializationException e)
            {
                this.logger.LogWarning(e, "Failed to deserialize json");
            }

            return result;
        }
    }

    internal class ErrorHandler
    {
        internal delegate string Callback();

        private readonly ILogger<ErrorHandler> logger;

        public ErrorHandler(ILogger<ErrorHandler> logger = null)
        {
            this.logger = logger ?? NullLogger<ErrorHandler>.Instance;
        }

        /// <summary>
        /// On success, error stays null and json holds the callback's output. On failure, json
        /// stays null and the error is filled in, so the response carries one or the other.
        /// </summary>
        public XTSResponse HandleError(string key, Callback block)
        {
            string json = null;
            XTSException error = null;

            try
            {
                json = block();
            }
            catch (XTSException e)
            {
                this.logger.LogError(e, "{msg}", e.Message);
                error = e;
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "{msg}", e.Message);
                // Any non-XTS exception becomes GENERAL_ERROR with the exception's full type name,
                // for example System.InvalidOperationException, kept alongside its message.
                error = new XTSException(e.Message, XTSStatus.GENERAL_ERROR, e.GetType().FullName);
            }

            return new XTSResponse(key, json, error);
        }
    }

    internal class ProcessUtil : IProcessUtil
    {
        private ICallerInfo callerInfo;
        private ProcessData processData = null;

        public ProcessUtil(ICallerInfo callerInfo)
        {
            this.callerInfo = callerInfo;
        }

        public ProcessData GetProcessData()
        {
            // Built on the first call from the current process id and returned unchanged
            // afterwards, so callerInfo is queried once per instance.
            if (this.processData != null) return processData;

            var pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            this.processData = new ProcessData(pid, callerInfo.Name(pid), callerInfo.Fingerprint(pid));
            return this.processData;
        }
    }
}
