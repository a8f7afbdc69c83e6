/*
 * Holds plain string settings for a response template, with no behaviour of its own.
 */
using System.Runtime.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// Lets data-contract serialization accept a ResponseAndDisconnectedTemplate wherever a
    /// ResponseTemplate is declared.
    /// </summary>
    [KnownType(typeof (ResponseAndDisconnectedTemplate))]
    public class ResponseTemplate
    {
        public string ResultToken { get; set; }
        public string Error { get; set; }
        public string Success { get; set; }
        public string SuccessValues { get; set; }
        public string ErrorValues { get; set; }
        public string ConnectionStatusPath { get; set; }
        public string ConnectionStatusValue { get; set; }
    }
}
