/*
 * Carries the default role id for JSON, copied from a DefaultRoleConfig. The id is nullable, so an
 * unset default role appears as null rather than zero.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    public class DefaultRoleConfigView
    {
        public DefaultRoleConfigView()
        {
        }

        public DefaultRoleConfigView(DefaultRoleConfig defaultRoleConfig)
        {
            DefaultRoleId = defaultRoleConfig.DefaultRoleId;
        }

        [JsonProperty("defaultRoleId")]
        [JsonPropertyName("defaultRoleId")]
        public int? DefaultRoleId { get; set; }
    }
}
