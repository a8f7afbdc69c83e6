/*
 * Moves the SCEP settings of an ADCS certificate authority template between the AdcsScepTemplate
 * entity and JSON. Property initializers give both flags the value true, three retry attempts and
 * a sixty-second delay. The copy constructor overwrites all four from the source, so these
 * defaults matter only for views built by the parameterless constructor, for example when the JSON
 * leaves a key out.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Certificates;

public class AdcsScepTemplateView
{
    [JsonProperty("useStaticChallenge")]
    [JsonPropertyName("useStaticChallenge")]
    public bool UseStaticChallenge { get; set; } = true;

    [JsonProperty("useScepClient")]
    [JsonPropertyName("useScepClient")]
    public bool UseScepClient { get; set; } = true;

    /// <summary>
    /// Nothing here checks the range, so a zero or negative count passes through unchanged.
    /// </summary>
    [JsonProperty("retryAttempts")]
    [JsonPropertyName("retryAttempts")]
    public int RetryAttempts { get; set; } = 3;

    [JsonProperty("retryDelayInSeconds")]
    [JsonPropertyName("retryDelayInSeconds")]
    public int RetryDelayInSeconds { get; set; } = 60;

    public AdcsScepTemplateView()
    {
    }

    /// <summary>
    /// ChallengeUrl is converted with ToString; a null ChallengeUrl on the source stays null here.
    /// </summary>
    public AdcsScepTemplateView(AdcsScepTemplate authorityTemplate)
    {
        ServiceUrl = authorityTemplate.ServiceUrl;
        UseScepClient = authorityTemplate.UseScepClient;
        UseStaticChallenge = authorityTemplate.UseStaticChallenge;
        // The key is always wrapped in a new SecretView, so StaticChallengeKey is non-null after
        // this constructor even if the source key is null.
        StaticChallengeKey = new SecretView(authorityTemplate.StaticChallengeKey);
        Thumbprint = authorityTemplate.Thumbprint;
        RetryAttempts = authorityTemplate.RetryAttempts;
        RetryDelayInSeconds = authorityTemplate.RetryDelayInSeconds;
        ChallengeUrl = authorityTemplate.ChallengeUrl?.ToString();
    }

    [JsonProperty("serviceUrl")]
    [JsonPropertyName("serviceUrl")]
    public string? ServiceUrl { get; set; }

    [JsonProperty("challengeUrl")]
    [JsonPropertyName("challengeUrl")]
    public string? ChallengeUrl { get; set; }

    [JsonProperty("staticChallengeKey")]
    [JsonPropertyName("staticChallengeKey")]
    public SecretView? StaticChallengeKey { get; set; }

    [JsonProperty("thumbprint")]
    [JsonPropertyName("thumbprint")]
    public string? Thumbprint { get; set; }
}
