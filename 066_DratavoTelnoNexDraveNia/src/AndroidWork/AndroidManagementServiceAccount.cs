/*
 * Serializable record of a project identifier with an access token, its token type and the moment
 * it expires; it does not derive from EnterpriseRequest.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    [DataContract]
    public class AndroidManagementServiceAccount
    {
        [DataMember]
        public string ProjectIdentifier { get; set; }

        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public string TokenType { get; set; }

        [DataMember]
        public DateTime ExpiryDate { get; set; }
    }
}
