namespace Dratavo.Identity.Resources.Configuration;

/// <summary>
/// Settings from which a resource manager is built with the client credentials flow.
/// </summary>
public class DratavoIdentityConfig
{
    public string BaseAddress { get; set; }

    public string ApplicationBaseUrlSuffix { get; set; }

    public string ApiAddressSuffix { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }

    public string ClientScopes { get; set; }
}
