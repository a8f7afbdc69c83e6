using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Certificates;

/// <summary>
/// SCEP settings of an AD CS authority. Both flags default to true, so a client that omits them
/// gets static challenge and the SCEP client enabled.
/// </summary>
public class AdcsScepTemplateView
{
    
    /// <summary>
    /// Service url of certificate authority.
    /// </summary>
    [JsonProperty("serviceUrl")]
    [JsonPropertyName("serviceUrl")]
    public string ServiceUrl { get; set; }

    /// <summary>
    /// Challenge url of certificate authority.
    /// </summary>
    [JsonProperty("challengeUrl")]
    [JsonPropertyName("challengeUrl")]
    public string ChallengeUrl { get; set; }

    /// <summary>
    /// Bool which indicates whether to use static challenge with SCEP
    /// </summary>
    [JsonProperty("useStaticChallenge")]
    [JsonPropertyName("useStaticChallenge")]
    public bool UseStaticChallenge { get; set; } = true;

    /// <summary>
    /// Static challenge key of certificate authority.
    /// </summary>
    [JsonProperty("staticChallengeKey")]
    [JsonPropertyName("staticChallengeKey")]
    public SecretView? StaticChallengeKey { get; set; }

    /// <summary>
    /// Bool which indicates whether to use scep client or not.
    /// If this bool is false, service URL will be treated like a Policy URL.
    /// </summary>
    [JsonProperty("useScepClient")]
    [JsonPropertyName("useScepClient")]
    public bool UseScepClient { get; set; } = true;

    /// <summary>
    /// Certificate thumbprint
    /// </summary>
    [JsonProperty("thumbprint")]
    [JsonPropertyName("thumbprint")]
    public string? Thumbprint { get; set; }

    [JsonProperty("retryAttempts")]
    [JsonPropertyName("retryAttempts")]
    public int RetryAttempts { get; set; }

    [JsonProperty("retryDelayInSeconds")]
    [JsonPropertyName("retryDelayInSeconds")]
    public int RetryDelayInSeconds { get; set; }

    /// <summary>
    /// Leaves ServiceUrl and ChallengeUrl null and both flags true.
    /// </summary>
    public AdcsScepTemplateView()
    {

    }
    /// <summary>
    /// The flags are copied from the entity, overriding the true defaults.
    /// </summary>
    public AdcsScepTemplateView(AdcsScepTemplate authorityTemplate)
    {
        ServiceUrl = authorityTemplate.ServiceUrl;
        UseScepClient = authorityTemplate.UseScepClient;
        UseStaticChallenge = authorityTemplate.UseStaticChallenge;
        // Always creates a SecretView, even when the stored key is null.
        StaticChallengeKey = new SecretView(authorityTemplate.StaticChallengeKey);
        Thumbprint = authorityTemplate.Thumbprint;
        RetryAttempts = authorityTemplate.RetryAttempts;
        RetryDelayInSeconds = authorityTemplate.RetryDelayInSeconds;
        // A null ChallengeUrl stays null. The entity value is stored as a string here,
        // whereas the PKI view keeps its URLs as Uri.
        ChallengeUrl = authorityTemplate.ChallengeUrl?.ToString();
    }
}
