/*
 * Base web view for certificate authority templates, with the fields that all authority types
 * share. Each serializer handles subclasses in its own way. Newtonsoft uses NJsonSchema's
 * JsonInheritanceConverter with a _discriminator property, and System.Text.Json uses
 * CATemplateViewJsonConverter. The KnownType attributes name the GenericSCEP, ADCS and EJBCA
 * views. Derived constructors call the copying constructor here before they set their own fields.
 */
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates;

[Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), NewtonsoftDiscriminatorPropertyName)]
[System.Text.Json.Serialization.JsonConverter(typeof(CATemplateViewJsonConverter))]
[KnownType(typeof(GenericSCEPTemplateView))]
[KnownType(typeof(AdcsTemplateView))]
[KnownType(typeof(EjbcaTemplateView))]
public class CATemplateView
{
    /// <summary>
    /// Equals the JSON key given to the AuthorityType property below.
    /// </summary>
    public const string AuthorityTypePropertyName = "authorityType";
    /// <summary>
    /// Passed to the Newtonsoft converter attribute above as the name of the discriminator key.
    /// </summary>
    public const string NewtonsoftDiscriminatorPropertyName = "_discriminator";

    public CATemplateView()
    {
    }

    public CATemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate)
    {
        Id = certificateAuthorityTemplate.Id;
        Name = certificateAuthorityTemplate.Name;
        AuthorityType = certificateAuthorityTemplate.AuthorityType;
        CreationDate = certificateAuthorityTemplate.CreationDate;
        // The ! only suppresses the nullable warning; a null user name is still stored as null.
        CreatedBy = certificateAuthorityTemplate.CreatedByUser.GetUserName()!;
        LastModifiedDate = certificateAuthorityTemplate.LastModifiedDate;
        LastModifiedBy = certificateAuthorityTemplate.LastModifiedByUser.GetUserName()!;
        CloudLinkAgentId = certificateAuthorityTemplate.CloudLinkAgentId;
        // A null CertificateTemplates collection reports 0, the same as an empty one; a collection
        // of 3 templates gives 3.
        NumberOfTemplates = certificateAuthorityTemplate.CertificateTemplates?.Count ?? 0;
    }

    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonProperty("authorityType")]
    [JsonPropertyName("authorityType")]
    public CAType AuthorityType { get; set; }

    [JsonProperty("creationDate")]
    [JsonPropertyName("creationDate")]
    public DateTimeOffset CreationDate { get; set; }

    [JsonProperty("lastModifiedDate")]
    [JsonPropertyName("lastModifiedDate")]
    public DateTimeOffset LastModifiedDate { get; set; }

    [JsonProperty("createdBy")]
    [JsonPropertyName("createdBy")]
    public string? CreatedBy { get; set; }

    [JsonProperty("lastModifiedBy")]
    [JsonPropertyName("lastModifiedBy")]
    public string? LastModifiedBy { get; set; }

    [JsonProperty("cloudLinkAgentId")]
    [JsonPropertyName("cloudLinkAgentId")]
    public int? CloudLinkAgentId { get; set; }

    [JsonProperty("numberOfTemplates")]
    [JsonPropertyName("numberOfTemplates")]
    public int? NumberOfTemplates { get; set; }
}
