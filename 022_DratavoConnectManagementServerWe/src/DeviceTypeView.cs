/*
 * Maps a DeviceType entity onto a JSON view of its identity, parent link, activation state,
 * remote-control settings, credential type and OEM flag. Most fields are copied one-to-one. The
 * remote-control template is the exception: only the path part of its normalized URL is kept,
 * under RemoteControlSuffix.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class DeviceTypeView
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public int Id { get; set; }
        
        [Newtonsoft.Json.JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("isAbstract")]
        [System.Text.Json.Serialization.JsonPropertyName("isAbstract")]
        public bool IsAbstract { get; set; }
        
        /// <summary>
        /// Nullable, so a type without a capability serializes this as null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("remoteControlCapability")]
        [System.Text.Json.Serialization.JsonPropertyName("remoteControlCapability")]
        public RemoteControlCapability? RemoteControlCapability { get; set; }

        [Newtonsoft.Json.JsonProperty("remoteControlSuffix")]
        [System.Text.Json.Serialization.JsonPropertyName("remoteControlSuffix")]
        public string RemoteControlSuffix { get; set; }

        [Newtonsoft.Json.JsonProperty("deactivated")]
        [System.Text.Json.Serialization.JsonPropertyName("deactivated")]
        public bool Deactivated { get; set; }
        
        [Newtonsoft.Json.JsonProperty("parentId")]
        [System.Text.Json.Serialization.JsonPropertyName("parentId")]
        public int? ParentId { get; set; }

        [Newtonsoft.Json.JsonProperty("oemGroup")]
        [System.Text.Json.Serialization.JsonPropertyName("oemGroup")]
        public bool OemGroup { get; set; }
        
        [Newtonsoft.Json.JsonProperty("credentialType")]
        [System.Text.Json.Serialization.JsonPropertyName("credentialType")]
        public ProtocolCredentialType? CredentialType { get; set; }

        /// <summary>
        /// The parameterless constructor lets a serializer create the view from incoming JSON; the
        /// other constructor is for mapping from the entity.
        /// </summary>
        public DeviceTypeView() { }

        public DeviceTypeView(DeviceType type)
        {
            Id = type.Id;
            Name = type.Name;
            IsAbstract = type.IsAbstract;
            ParentId = type.ParentId;
            Deactivated = type.Deactivated;
            RemoteControlCapability = type.RemoteControlCapability;
            CredentialType = type.CredentialType;
            // A null, empty or whitespace-only template skips normalization and leaves
            // RemoteControlSuffix null.
            if (!string.IsNullOrWhiteSpace(type.RemoteControlTemplate))
            {
                // The template must form a valid URL once normalized, because the next line reads
                // a Uri property from the result.
                var uri = URIHelper.NormalizeTemplateUrl(type.RemoteControlTemplate); 
                // AbsolutePath keeps only the escaped path of the Uri and drops scheme, host,
                // port, query and fragment. A template whose path is /console/open yields exactly
                // that string.
                RemoteControlSuffix = uri.AbsolutePath;
            }
            OemGroup = type.OemGroup;
        }
    }
}
