using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates;

/// <summary>
/// Base class for CertificateAuthorityTemplate
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(NJsonSchema.NewtonsoftJson.Converters.JsonInheritanceConverter), "_discriminator")]
[KnownType(typeof(GenericSCEPTemplateView))]
[KnownType(typeof(AdcsTemplateView))]
[KnownType(typeof(EjbcaTemplateView))]
[System.Text.Json.Serialization.JsonConverter(typeof(CATemplateViewJsonConverter))]
public class CATemplateView
{
    /// <summary>
    /// Base CA template view. Newtonsoft resolves subclasses through the "_discriminator" property,
    /// and System.Text.Json uses CATemplateViewJsonConverter instead. A new subclass must be added
    /// as a KnownType and handled by that converter.
    /// </summary>
    public CATemplateView()
    { }

    /// <summary>
    /// CreatedByUser and LastModifiedByUser must not be null here, because GetUserName is called on
    /// them directly.
    /// </summary>
    public CATemplateView(CertificateAuthorityTemplate certificateAuthorityTemplate)
    {
        Id = certificateAuthorityTemplate.Id;
        Name = certificateAuthorityTemplate.Name;
        AuthorityType = certificateAuthorityTemplate.AuthorityType;
        CreationDate = certificateAuthorityTemplate.CreationDate;
        CreatedBy = certificateAuthorityTemplate.CreatedByUser.GetUserName();
        LastModifiedDate = certificateAuthorityTemplate.LastModifiedDate;
        LastModifiedBy = certificateAuthorityTemplate.LastModifiedByUser.GetUserName();
        CloudLinkAgentId = certificateAuthorityTemplate.CloudLinkAgentId;
        // A null template collection counts as 0, so the value is never null when this constructor
        // is used.
        NumberOfTemplates = certificateAuthorityTemplate.CertificateTemplates?.Count ?? 0;
    }
    /// <summary>
    /// The unique Id for the certificate authority template
    /// </summary>
    [JsonPropertyName("id")]
    [Newtonsoft.Json.JsonProperty("id")]
    public int Id { get; set; }

    /// <summary>
    /// The name of the certificate authority template
    /// </summary>
    [JsonPropertyName("name")]
    [Newtonsoft.Json.JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>
    /// These names are for the converters. The first must match the JSON name of AuthorityType, and
    /// the second must match the discriminator in the Newtonsoft converter attribute.
    /// </summary>
    public const string AuthorityTypePropertyName = "authorityType";
    public const string NewtonsoftDiscriminatorPropertyName = "_discriminator";

    /// <summary>
    /// Creation Date of the certificate authority template
    /// Data is returned in UTC format
    /// </summary>
    [JsonPropertyName("creationDate")]
    [Newtonsoft.Json.JsonProperty("creationDate")]
    public DateTimeOffset CreationDate { get; set; }

    /// <summary>
    /// The authority type of the certificate authority template
    /// </summary>
    [JsonPropertyName("authorityType")]
    [Newtonsoft.Json.JsonProperty("authorityType")]
    public CAType AuthorityType { get; set; }

    /// <summary>
    /// Last modified date of the certificate authority template
    /// Data is returned in UTC format
    /// </summary>
    [JsonPropertyName("lastModifiedDate")]
    [Newtonsoft.Json.JsonProperty("lastModifiedDate")]
    public DateTimeOffset LastModifiedDate { get; set; }

    /// <summary>
    /// Created by user name property
    /// </summary>
    [JsonPropertyName("createdBy")]
    [Newtonsoft.Json.JsonProperty("createdBy")]
    public string? CreatedBy { get; set; }

    /// <summary>
    /// Last modified by user name property
    /// </summary>
    [JsonPropertyName("lastModifiedBy")]
    [Newtonsoft.Json.JsonProperty("lastModifiedBy")]
    public string? LastModifiedBy { get; set; }

    /// <summary>
    /// CloudLink Agent Id property
    /// </summary>
    [JsonPropertyName("cloudLinkAgentId")]
    [Newtonsoft.Json.JsonProperty("cloudLinkAgentId")]
    public int? CloudLinkAgentId { get; set; }

    /// <summary>
    /// Number of templates associated with this Certificate Authority Template
    /// </summary>
    [JsonPropertyName("numberOfTemplates")]
    [Newtonsoft.Json.JsonProperty("numberOfTemplates")]
    public int? NumberOfTemplates { get; set; }
}
