/*
 * Flattens a DeviceType entity into a JSON shape whose camelCase names are declared for both
 * Newtonsoft.Json and System.Text.Json, so either serializer emits the same fields. The copying
 * constructor carries most fields across one to one. The remote-control template is the exception:
 * it is not copied but reduced to the path part of its normalized URL. The parameterless
 * constructor leaves every property at its default so deserializers can fill it.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities;
public class DeviceTypeView
{
    public DeviceTypeView()
    {
    }

    /// <summary>
    /// The type argument is dereferenced without a check, so a null DeviceType throws
    /// NullReferenceException on the first assignment.
    /// </summary>
    public DeviceTypeView(DeviceType type)
    {
        Id = type.Id;
        Name = type.Name;
        IsAbstract = type.IsAbstract;
        ParentId = type.ParentId;
        Deactivated = type.Deactivated;
        RemoteControlCapability = type.RemoteControlCapability;
        CredentialType = type.CredentialType;
        // A null, empty or whitespace-only template leaves RemoteControlSuffix null and skips
        // NormalizeTemplateUrl, so only a non-blank template is parsed.
        if (!string.IsNullOrWhiteSpace(type.RemoteControlTemplate))
        {
            var remoteControlNormalizedUrl = Common.URIHelper.NormalizeTemplateUrl(type.RemoteControlTemplate);
            RemoteControlSuffix = remoteControlNormalizedUrl.AbsolutePath;
        }

        OemGroup = type.OemGroup;
    }

    [JsonProperty("id")]
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("isAbstract")]
    [System.Text.Json.Serialization.JsonPropertyName("isAbstract")]
    public bool IsAbstract { get; set; }

    [JsonProperty("remoteControlCapability")]
    [System.Text.Json.Serialization.JsonPropertyName("remoteControlCapability")]
    public RemoteControlCapability? RemoteControlCapability { get; set; }

    [JsonProperty("remoteControlSuffix")]
    [System.Text.Json.Serialization.JsonPropertyName("remoteControlSuffix")]
    public string RemoteControlSuffix { get; set; }

    [JsonProperty("deactivated")]
    [System.Text.Json.Serialization.JsonPropertyName("deactivated")]
    public bool Deactivated { get; set; }

    [JsonProperty("parentId")]
    [System.Text.Json.Serialization.JsonPropertyName("parentId")]
    public int? ParentId { get; set; }

    [JsonProperty("oemGroup")]
    [System.Text.Json.Serialization.JsonPropertyName("oemGroup")]
    public bool OemGroup { get; set; }

    [JsonProperty("credentialType")]
    [System.Text.Json.Serialization.JsonPropertyName("credentialType")]
    public ProtocolCredentialType? CredentialType { get; set; }
}
