/*
 * User name and password pair exchanged as a data contract under lowercase JSON names, with both
 * members marked required for DataAnnotations validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class AccountCredentialModel
    {
        [DataMember(Name = "userName"), Required]
        public string UserName { get; set; }

        [DataMember(Name = "password"), Required]
        public string Password { get; set; }
    }
}
