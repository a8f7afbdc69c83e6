using Dratavo.XTSocket.Common;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Error.Base;
using Dratavo.XTSocket.Iam.Model;

namespace Dratavo.XTSocket.Transform.Models;

public partial class Plugin
{
    internal List<PluginTopic> Topics { get; }

    internal List<string> FList { get; }

    internal string Name { get; }

    internal Dictionary<string, object> Misc { get; }

    internal string Description { get; }

    internal string AppName { get; set; }

    /// <summary>
    /// A single Plugin is built once and shared, so topics added through one read are kept for the next.
    /// </summary>
    public static Plugin IamPlugin { get; } = new Plugin(new List<string> { "LV", "NAT" }, "IAM", "", null);

    private void SetTab(int tab)
    {
        // A tab marker is a DType -1 entry holding only the tab index, with no key, message or
        // settings.
        Topics.Add(new PluginTopic(-1, tab: tab));
    }

    /// <summary>
    /// Adds the title entry at the given tab, then a tab marker at tab + 1. For tab 0 the list gets
    /// the title at 0, followed by a marker at 1.
    /// </summary>
    public void SetTitle(string title, int tab)
    {
        var topic = new PluginTopic(-1, message: title, tab: tab);
        Topics.Add(topic);
        SetTab(tab + 1);
    }

    public void NonDisplayTopic(string key, string message, DataType dataType, NonDisplayTopicSettings settings, string desc = "")
    {
        // Checked before the topic is built, so a rejected INTEGER topic adds nothing to Topics.
        if (DataType.INTEGER == dataType && settings.SignificantChange == null)
            throw new SchemaException("For DataType.INTEGER, sc must not be null.", XTSStatus.InvalidSchema);

        // Displayable 0 marks the topic as non-display. Ranges are not passed and stay null.
        var topic = new PluginTopic((int)dataType, key, message, description: desc,
            settings: new TopicSettings(dispUnits: settings.DispUnits, displayable: 0, frequency: settings.Frequency,
                significantChange: settings.SignificantChange, scVals: settings.ScVals));

        // String topics never keep a significant change or its values, even when the caller set
        // them.
        if (DataType.STRING == dataType)
        {
            topic.Settings.SignificantChange = null;
            topic.Settings.ScVals = null;
        }

        Topics.Add(topic);
    }

    public void DisplayTopic(string key, string message, DataType dataType, DisplayTopicSettings settings, string desc = "")
    {
        // Same rule as for non-display topics. INTEGER needs a significant change, and nothing is
        // added when it is missing.
        if (DataType.INTEGER == dataType && settings.SignificantChange == null)
            throw new SchemaException("For DataType.INTEGER, sc must not be null.", XTSStatus.InvalidSchema);

        // Displayable 1 marks the topic as display, with ranges taken from the caller's settings.
        var topic = new PluginTopic((int)dataType, key, message, description: desc,
            settings: new TopicSettings(settings.DispUnits, 1, settings.Ranges, settings.Frequency,
                settings.SignificantChange, settings.ScVals));

        if (DataType.STRING == dataType)
        {
            topic.Settings.SignificantChange = null;
            topic.Settings.ScVals = null;
        }

        Topics.Add(topic);
    }

    public void EventTopic(string key, string msg, string desc = "")
    {
        // Event topics use DType 50 and carry no settings.
        var topic = new PluginTopic(50, key, message: msg, description: desc);
        Topics.Add(topic);
    }

    public void FeaturePluginTopic(string key, string msg, string desc = "")
    {
        // Feature topics use DType 51 and carry no settings.
        var topic = new PluginTopic(51, key, message: msg, description: desc);
        Topics.Add(topic);
    }

    /// <summary>
    /// Event is tested first, so an IAM that is both event and displayable becomes an event topic.
    /// Both other paths use frequency 15.
    /// </summary>
    private void AddTopic(IAM iam)
    {
        if (iam.IsEvent())
        {
            EventTopic(iam.GetKey(), iam.GetMsg(), iam.GetDescription());
            return;
        }

        if (iam.IsDisplayable())
        {
            // A displayable INTEGER IAM whose GetSignificantChange returns null makes DisplayTopic
            // throw SchemaException.
            DisplayTopic(iam.GetKey(), iam.GetMsg(), iam.GetReturnType(),
                new DisplayTopicSettings(iam.GetRanges(), iam.GetDispUnit(), 15, iam.GetSignificantChange()),
                iam.GetDescription());
            return;
        }

        // The significant change is fixed at 5 here, so an INTEGER non-display topic always passes
        // the check.
        NonDisplayTopic(iam.GetKey(), iam.GetMsg(), iam.GetReturnType(),
            new NonDisplayTopicSettings(iam.GetDispUnit(), 15, 5),
            iam.GetDescription());
    }

    /// <summary>
    /// Each Enable method appends a title at tab 0 and then its topics. Calling one twice appends
    /// them again, since Topics is never checked for duplicates.
    /// </summary>
    public void EnableMemoryTopics()
    {
        SetTitle("Memory Topics", 0);
        AddTopic(IAM.RAM_USED);
        AddTopic(IAM.RAM_USED_PERCENT);
        AddTopic(IAM.PRIVATE_MEMORY);
    }

    public void EnableStorageTopics()
    {
        SetTitle("Storage Topics", 0);
        AddTopic(IAM.VIRTUAL_MEMORY);
        AddTopic(IAM.APP_CACHE);
        AddTopic(IAM.INTERNAL_STORAGE);
    }

    public void EnablePerformanceTopics()
    {
        SetTitle("Performance Topics", 0);
        AddTopic(IAM.APP_PRIORITY);
    }

    public void EnableAppInsightTopics()
    {
        SetTitle("Insight Topics", 0);
        AddTopic(IAM.CRASHES);
        AddTopic(IAM.LAST_OPENED);
    }
}

internal static class PluginExtensions
{
    /// <summary>
    /// For Newtonsoft.Json using serializer       
    /// </summary>
    /// <param name="plugin"></param>
    /// <returns></returns>
    public static Dictionary<string, Newtonsoft.Json.Linq.JToken> GetNewtonsoftMisc(this Plugin plugin)
    {
        // A null Misc yields null, not an empty dictionary.
        if (plugin.Misc == null)
            return null;

        // Each value is converted separately with JToken.FromObject, and keys are kept as they
        // are.
        return plugin.Misc.ToDictionary(kvp => kvp.Key, kvp => Newtonsoft.Json.Linq.JToken.FromObject(kvp.Value));
    }

    /// <summary>
    /// For System.Text.Json using serializer
    /// </summary>
    /// <param name="plugin"></param>
    /// <returns></returns>
    public static Dictionary<string, System.Text.Json.JsonElement> GetSystemTextJsonMisc(this Plugin plugin)
    {
        if (plugin.Misc == null)
        {
            return null;
        }

        // Serializing and reading back turns every value into a JsonElement, so values must be
        // serializable by System.Text.Json.
        return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>
            (System.Text.Json.JsonSerializer.Serialize(plugin.Misc));
    }
}

/// <summary>
/// Use this class in the plugin to hold the values of the topic settings
/// </summary>
internal class TopicSettings(string dispUnits = null, int? displayable = null,
    List<object> ranges = null,
    int? frequency = null, object significantChange = null, List<object> scVals = null)
{
    /// <summary>
    /// Display unit.
    /// </summary>
    public string DispUnits { get; set; } = dispUnits;

    /// <summary>
    /// Set if displayable: 1 for display topics, 0 for non-display topics.
    /// </summary>
    public int? Displayable { get; set; } = displayable;    

    /// <summary>
    /// Ranges of the topic.
    /// </summary>
    public List<object> Ranges { get; set; } = ranges;

    /// <summary>
    /// Set the frequency (in milliseconds) at which this topic should be checked for significant
    /// changes see property <see cref="SignificantChange"></see>. This is overridden by the canonical setting on the topic.
    /// </summary>
    public int? Frequency { get; set; } = frequency;

    /// <summary>
    /// Set sc to a value that must change from present value before iAM will check this topic again. This is given
    /// as a percentage of the maximum span of displayable if displayable is &lt; 100.  If displayable >= 100 then this
    /// value should be given as the absolute value. This is overridden by the canonical setting on the topic.
    /// </summary>
    /// <example><see cref="ScVals"/> holds the data this <see cref="SignificantChange"/> is applied when the topic is the target of Dependencies</example>
    /// <example><code>SignificantChange = 100</code></example>
    public object SignificantChange { get; set; } = significantChange;

    /// <summary>
    /// This value is optional but if added, has a direct dependency to <see cref="SignificantChange"/> and must contain
    /// validate as Dependencies will change e.g. for Feature Plugin Topic(List&lt;object>&lt;double or int>) 
    /// </summary>
    /// <example><code>sc = new List&lt;object> { 10, 20, .3 },</code></example>
    public List<object> ScVals { get; set; } = scVals;
}

/// <summary>
/// Sets the DisplayTopicSettings for the Display Topic to be created
/// </summary>
/// <param name="ranges"></param>
/// <param name="dispUnits"></param>
/// <param name="frequency"></param>
/// <param name="significantChange"></param>
/// <param name="scVals"></param>
public class DisplayTopicSettings(List<object> ranges, string dispUnits, int frequency, object significantChange = null, List<object> scVals = null)
{
    public List<object> Ranges { get; } = ranges;
    public string DispUnits { get; } = dispUnits;
    public int Frequency { get; } = frequency;
    public object SignificantChange { get; } = significantChange;
    public List<object> ScVals { get; } = scVals;
}

/// <summary>
/// Sets the NonDisplayTopicSettings for the NonDisplay Topic to be created
/// </summary>
/// <param name="dispUnits"></param>
/// <param name="frequency"></param>
/// <param name="significantChange"></param>
/// <param name="scVals"></param>
public class NonDisplayTopicSettings(string dispUnits, int frequency, object significantChange = null, List<object> scVals = null)
{
    public string DispUnits { get; } = dispUnits;
    public int Frequency { get; } = frequency;
    public object SignificantChange { get; } = significantChange;
    public List<object> ScVals { get; } = scVals;
}

/// <summary>
/// Single source for all Topics this plugin supplies.
/// </summary>
/// <param name="dType"> DataType of the topic being added <see cref="DataType"/></param>
/// <param name="key">Plugin Topic must use  a the string represents the application's resource entry <see cref="Key"/> that corresponds to a topic name defined in schema.json file.  The value shall ignore the case (e.g. topic2 and TOPIC2 are considered equal).
/// <br/> <example>Schema Topic List(in Json abstract)<code>{ "tn":"TS", "dt":8, "msg":"Time Synchronizer", "sch":{ "alive":6, "threshold":15000 }  },</code></example></param>
/// <param name="message">The  string represents the application's resource entry that corresponds to the navigation page title of the topic Note: it shall be informative as it represents Heading on the client UI </param>
/// <param name="tab">Only use one needed for a Tab and its topic in the topic list</param>
/// <param name="description">optional but allows you describe the usage of the topic added. Note it used as purpose field in the topics manager tool</param>
/// <param name="settings">Topic settings used to control how topic is handled; <see cref="TopicSettings"/> </param>
internal class PluginTopic(int dType, string key = null, string message = null, int? tab = null, string description = null, TopicSettings settings = null)
{
    /// <summary>
    /// Plugin Topic must use  a the string represents the application's resource entry that corresponds to a topic name defined in schema.json file.  The value shall ignore the case (e.g. topic2 and TOPIC2 are considered equal).
    /// </summary>
    /// <example>
    /// Schema Topic List(in Json abstract)
    /// <code>
    /// { "tn":"TS", "dt":8, "msg":"Time Synchronizer", "sch":{ "alive":6, "threshold":15000 }  },
    /// </code>
    /// </example>
    public string Key { get; set; } = key;

    /// <summary>
    /// The  string represents the application's resource entry that corresponds to the navigation page title of the topic Note: it shall be informative as it represents Heading on the client UI
    /// </summary>
    public string Message { get; set; } = message;

    /// <summary>
    /// Identifies the topic's DataType
    /// DataType.X, replacing X with   <see cref="DataType"/>.
    /// </summary>
    public int DType { get; set; } = dType;

    /// <summary>
    /// Allow a topic to be a title, which creates a section title on the top nav bar on iAM, within which topics will be collapsed together.
    /// </summary>
    public int? Tab { get; set; } = tab;

    /// <summary>
    /// optional but allows you describe the usage of the topic added. Note it used as purpose field in the topics manager tool.
    /// </summary>
    public string Description { get; set; } = description;

    /// <summary>
    /// Null for title, tab, event and feature entries; only display and non-display topics set it.
    /// </summary>
    public TopicSettings Settings { get; set; } = settings;
}
