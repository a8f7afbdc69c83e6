/*
 * Credentials for the MC service account, with the user name and the stored password also bound to
 * required configuration settings.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract]
    public class MCServiceCredential
    {
        [DataMember(Name = "userName"),
         MaxLength(100),
         ConfigurationSetting("MCServiceUserName", Required = true)]
        public string UserName { get; set; }

        [DataMember(Name = "updatePassword")]
        public bool UpdatePassword { get; set; }

        [DataMember(Name = "userPassword"), MaxLength(85)]
        public string UserPassword { get; set; }

        /// <summary>
        /// This member has no DataMember, so it never appears in the serialized contract, and its
        /// setting is encrypted when stored.
        /// </summary>
        [ConfigurationSetting("MCServiceUserPassword", Required = true, EncryptToStorage = true)]
        public string StoredPassword { get; set; }
    }
}
