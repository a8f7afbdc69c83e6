namespace Dratavo.XTSocket.Transform.Models;

/// <summary>
/// The constructor of Plugin, whose other part holds the topic builders.
/// </summary>
public partial class Plugin
{
    /// <summary>
    /// fList names the features the plugin offers; the name is also the name its schema is
    /// published under. Misc may be null.
    /// </summary>
    public Plugin(List<string> fList, string name, string description, Dictionary<string, object> misc)
    {
        FList = fList;
        Name = name;
        AppName = name;
        Description = description;
        Misc = misc;
        Topics = new List<PluginTopic>();
    }
}
