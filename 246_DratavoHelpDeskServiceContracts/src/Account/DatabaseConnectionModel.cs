/*
 * Settings for reaching a database server, bound as a data contract and checked with
 * DataAnnotations: an access URL, server and database names, the authentication mode, and a user
 * name and password.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Service.Contracts.Properties;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class DatabaseConnectionModel
    {
        /// <summary>
        /// Validation fails when the value is missing or is rejected by the Url attribute, and the
        /// message comes from the Error_InvalidUrl resource.
        /// </summary>
        [DataMember(Name = "accessUrl")]
        [DataType(DataType.Url), Required, Url(ErrorMessageResourceName = "Error_InvalidUrl", ErrorMessageResourceType = typeof(Resources))]
        public string AccessUrl { get; set; }

        [DataMember(Name = "serverName")]
        [Required]
        public string ServerName { get; set; }

        [DataMember(Name = "databaseName")]
        [Required]
        public string DatabaseName { get; set; }

        [DataMember(Name = "authenticationMode")]
        [Required]
        public ServerAuthenticationMode AuthenticationMode { get; set; }

        /// <summary>
        /// AllowEmptyStrings lets an empty string pass Required while null still fails, and
        /// Password follows the same rule.
        /// </summary>
        [DataMember(Name = "userName")]
        [Required(AllowEmptyStrings = true)]
        public string UserName { get; set; }

        [DataMember(Name = "password"), Required(AllowEmptyStrings = true)]
        public string Password { get; set; }
    }
}
