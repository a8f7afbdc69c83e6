namespace Dratavo.Connect.Protocols.Stacks.Base;

/// <summary>
/// One-time init settings kept while the definitions of an API are still awaited: the API, its instance and the
/// registration settings that came with the initialization (declared nowhere in the tree; written from its caller).
/// </summary>
public class OneTimeInitSettingsNG : OneTimeInitSettings
{
    public string ApiId { get; set; }

    public string ApiInstanceId { get; set; }

    public object Settings { get; set; }
}
