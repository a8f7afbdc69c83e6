namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     The configuration property info.
/// </summary>
internal sealed class ConfigurationPropertyInfo
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ConfigurationPropertyInfo" /> class.
    /// </summary>
    /// <param name="key">
    ///     The configuration key.
    /// </param>
    /// <param name="encrypted">
    ///     A value indicating whether the value is encrypted.
    /// </param>
    public ConfigurationPropertyInfo(string key, bool encrypted)
    {
        // The key is not validated; null or duplicate keys surface later, when Build runs.
        Key = key;
        Encrypted = encrypted;
    }

    /// <summary>
    ///     The configuration key.
    /// </summary>
    public string Key { get; }
        
    /// <summary>
    ///     A value indicating whether the value is encrypted.
    /// </summary>
    public bool Encrypted { get; } 
}
