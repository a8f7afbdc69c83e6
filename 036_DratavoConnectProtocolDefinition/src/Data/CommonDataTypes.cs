using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    /// <summary>
    /// Pairs option values with display labels by position. The entry at index i of Values is shown
    /// with the entry at index i of Labels, so both lists must stay in the same order and hold the
    /// same count. For example, values ["0","1"] with labels ["Off","On"] display "Off" for 0. A
    /// label list shorter than the value list leaves trailing values without a label. Both lists
    /// are get-only here.
    /// </summary>
    public interface IEnum
    {
        /// <summary>
        /// List of values against labels
        /// </summary>
        [JsonPropertyName("values")]
        List<string> Values { get; }

        /// <summary>
        /// List of labels against values, they should be equal in number to values
        /// </summary>
        [JsonPropertyName("labels")]
        List<string> Labels { get; }
    }

    /// <summary>
    /// Bounds are held as strings, so they are compared only after parsing to the input's type.
    /// </summary>
    public interface IRange
    {
        /// <summary>
        /// Maximum value of the range
        /// </summary>
        [JsonPropertyName("maxValue")]
        string MaxValue { get; set; }

        /// <summary>
        /// Minimum value of the range
        /// </summary>
        [JsonPropertyName("minValue")]
        string MinValue { get; set; }
    }
}
