/*
 * Describes an API client registration as a data contract with camelCase member names, and carries
 * its validation rules: a name is required, and any redirect URI must be an absolute HTTP or HTTPS
 * address, with fragments allowed.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Client.Properties;

namespace Dratavo.HelpDesk.Framework.Client.Models
{
    [DataContract]
    public class ApiClientModel
    {
        /// <summary>
        /// Stores the four values as given, without checks; validation happens only when the
        /// attributes are evaluated.
        /// </summary>
        public ApiClientModel(string name, string clientId, string clientSecret, string redirectUri)
        {
            Name = name;
            ClientId = clientId;
            ClientSecret = clientSecret;
            RedirectUri = redirectUri;
        }

        public ApiClientModel()
        {
        }

        [DataMember(Name = "name"), Required]
        public string Name { get; set; }

        [DataMember(Name = "clientId")]
        public string ClientId { get; set; }

        [DefaultValue(""), DataMember(Name = "clientSecret")]
        public string ClientSecret { get; set; }

        [DefaultValue(""), DataMember(Name = "redirectUri"), UrlDataType(new[] { "HTTP", "HTTPS" }, true, ErrorMessageResourceName = "Error_InvalidUrl", ErrorMessageResourceType = typeof(Resources))]
        public string RedirectUri { get; set; }
    }
}
