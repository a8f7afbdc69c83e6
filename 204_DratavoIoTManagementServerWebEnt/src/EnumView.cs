/*
 * Moves an enumeration's values and labels between JSON and the protocol-definition Enum type as
 * two parallel string lists. One constructor reads the lists from an Enum, and
 * ConvertToDataStructure builds a new Enum back from them.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using Enum = Dratavo.IoT.ProtocolDefinitions.Models.Data.Enum;

namespace Dratavo.IoT.ManagementServer.WebEntities;
public class EnumView
{
    public EnumView()
    {
    }

    public EnumView(Enum enumStructure)
    {
        // A null enumStructure sets both lists to null, replacing the empty-list initializers. A
        // non-null one hands over its list references rather than copies.
        Values = enumStructure?.Values;
        Labels = enumStructure?.Labels;
    }

    [JsonProperty("values")]
    [JsonPropertyName("values")]
    public List<string> Values { get; set; } = new List<string>();

    [JsonProperty("labels")]
    [JsonPropertyName("labels")]
    public List<string> Labels { get; set; } = new List<string>();

    public Enum ConvertToDataStructure()
    {
        Enum result = new(); // NOSONAR
        // AddRange copies the items into the new Enum's lists; a null Values or Labels here throws
        // ArgumentNullException.
        result.Values.AddRange(Values);
        result.Labels.AddRange(Labels);
        return result;
    }
}
