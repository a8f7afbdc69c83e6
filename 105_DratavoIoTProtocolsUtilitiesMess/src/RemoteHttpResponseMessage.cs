/*
 * Serializable data holder for an HTTP response, with its body carried as Base64 text.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    [Serializable]
    public class RemoteHttpResponseMessage
    {
        public int StatusCode { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Each header name maps to an array, so one name can carry several values.
        /// </summary>
        public Dictionary<string, string[]> Headers { get; set; }
        public string ContentBase64 { get; set; }
    }
}
