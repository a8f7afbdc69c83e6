/*
 * Data shapes for passing an HTTP request and its response as a remote message, with bodies
 * carried as Base64 text, plus a status for certificate actions.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Utilities.Messages
{
    [System.Serializable]
    public class RemoteHttpRequestMessage
    {
        public string Method { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Request headers are a flat sequence of strings, while the response maps each header name
        /// to an array of values.
        /// </summary>
        public IEnumerable<string> Headers { get; set; }
        public string ContentBase64 { get; set; }
    }

    [System.Serializable]
    public class RemoteHttpResponseMessage
    {
        public int StatusCode { get; set; }
        public string ErrorMessage { get; set; }
        public Dictionary<string, string[]> Headers { get; set; }
        public string ContentBase64 { get; set; }
    }

    public enum CertActionStatus
    {
        // Assign values in front of order to make the enum consistent with diffrent version.
        Unknown = 0,
        Deployed = 1,
        DeploymentFailed = 2,
        ReadyToActivate = 3,
        ActivationRequestFailed = 4,
        ActivationCancelled = 5
    }
};
