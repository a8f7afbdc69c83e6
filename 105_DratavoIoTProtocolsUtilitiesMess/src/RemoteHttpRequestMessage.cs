/*
 * Serializable data holder for an HTTP request: method, URL, header strings and a body encoded as
 * Base64 text.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    [Serializable]
    public class RemoteHttpRequestMessage
    {
        public string Method { get; set; }
        public string Url { get; set; }
        public IEnumerable<string> Headers { get; set; }
        public string ContentBase64 { get; set; }
    }
}
