using System.Runtime.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    /// <summary>
    /// Lets data-contract serialization accept the derived template wherever this type is declared.
    /// </summary>
    [KnownType(typeof(ResponseAndDisconnectedTemplate))]
    public class ResponseTemplate
    {
        /// <summary>
        /// Pattern to extract result from response if it exists
        /// </summary>
        public string ResultToken { get; set; }

        /// <summary>
        /// Pattern to extract error from response
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Regular expression to match for getting Success results
        /// </summary>
        public string Success { get; set; }

        /// <summary>
        /// Success Values to match
        /// </summary>
        public string SuccessValues { get; set; }

        /// <summary>
        /// Error Values to match
        /// </summary>
        public string ErrorValues { get; set; }

        /// <summary>
        /// Path to connection status
        /// </summary>
        public string ConnectionStatusPath { get; set; }

        /// <summary>
        /// valule matched in RegEx
        /// </summary>
        public string ConnectionStatusValue { get; set; }
    }
}
