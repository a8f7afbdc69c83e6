/*
 * Result of requesting a token for one MC connection: its id and name, the JSON web token
 * response, and an error code with a reason.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract, ExcludeFromCodeCoverage]
    public class McTokenModel
    {
        [DataMember(Name = "id"), Required]
        public int Id { get; set; }

        [DataMember(Name = "connectionName"), Required]
        public string ConnectionName { get; set; }

        [DataMember(Name = "token"), Required]
        public JsonWebTokenResponse Token { get; set; }

        /// <summary>
        /// This is a plain int, so it stays 0 when the member is absent from the payload.
        /// </summary>
        [DataMember(Name = "errorCode")]
        public int ErrorCode { get; set; }

        [DataMember(Name = "errorReason")]
        public string ErrorReason { get; set; }
    }
}
