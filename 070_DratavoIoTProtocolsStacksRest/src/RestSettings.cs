/*
 * RestRegisterAPISettings is the serialized envelope that carries RestSettings together with
 * webhook subscriber info keyed by component id. It exists because RestSettings itself does not
 * serialize WhrSubscriberInfo; ToRestSettings moves that info back onto the settings object.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

public class RestRegisterAPISettings
{
    [JsonConstructor]
    public RestRegisterAPISettings()
    {
    }

    public RestRegisterAPISettings(
        RestSettings restRegistrationSettings,
        Dictionary<string, List<WhrSubscriberInfo>> whrSubscriberInfo
    )
    {
        RestRegistrationSettings = restRegistrationSettings;
        WhrSubscriberInfo = whrSubscriberInfo;
    }

    public RestRegisterAPISettings(
        RestSettings restRegistrationSettings,
        string componentId,
        List<WhrSubscriberInfo> whrSubscriberInfoForCurrentComponent
    )
    {
        RestRegistrationSettings = restRegistrationSettings;
        // With a null or empty list the dictionary is left null; ToRestSettings later replaces
        // that null with an empty dictionary.
        if (whrSubscriberInfoForCurrentComponent is { Count: > 0 })
        {
            WhrSubscriberInfo = new Dictionary<string, List<WhrSubscriberInfo>>
                { { componentId, whrSubscriberInfoForCurrentComponent } };
        }
    }


    [JsonPropertyName("RestRegistrationSettings")]
    public RestSettings RestRegistrationSettings { get; set; }

    [JsonPropertyName("WhrSubscriberInfo")]
    public Dictionary<string, List<WhrSubscriberInfo>> WhrSubscriberInfo { get; set; }

    public RestSettings ToRestSettings()
    {
        // Returns the same RestRegistrationSettings instance, changed in place rather than copied;
        // a null RestRegistrationSettings makes the next line throw NullReferenceException.
        var restSettings = this.RestRegistrationSettings;
        restSettings.WhrSubscriberInfo = this.WhrSubscriberInfo ?? new Dictionary<string, List<WhrSubscriberInfo>>();
        return restSettings;
    }
}

public class RestSettings : SettingsNG
{
    public RestSettings()
    {
    }

    public RestSettings CreateShallowCopy()
    {
        // MemberwiseClone copies references, so the copy shares the same WhrSubscriberInfo
        // dictionary with the original.
        return (RestSettings)MemberwiseClone();
    }

    [JsonIgnore] public Dictionary<string, List<WhrSubscriberInfo>> WhrSubscriberInfo { get; set; } = new();
}
