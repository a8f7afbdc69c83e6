namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// This is same as PublishAppUploadedIntegrity.urlData
/// </summary>
public class UrlData
{
    /// <summary>
    /// Stays null until set; callers must handle a missing URL.
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public UrlData()
    {
        Url = null;
    }
}
