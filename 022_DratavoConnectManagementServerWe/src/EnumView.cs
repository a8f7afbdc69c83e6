/*
 * Carries an enum description as two string lists, values and labels, taking them from a DataEnum
 * and writing them back into a new one.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using DataEnum = Dratavo.Connect.ProtocolDefinitions.Models.Data.Enum;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class EnumView
    {
        public EnumView()
        {
        }

        /// <summary>
        /// A null structure sets both lists to null, replacing the empty defaults; otherwise the
        /// structure's own list objects are assigned, not copied.
        /// </summary>
        public EnumView(DataEnum enumStructure)
        {
            Values = enumStructure?.Values;
            Labels = enumStructure?.Labels;
        }

        [JsonProperty("values")]
        [JsonPropertyName("values")]
        public List<string> Values { get; set; } = new List<string>();
        
        [JsonProperty("labels")]
        [JsonPropertyName("labels")]
        public List<string> Labels { get; set; } = new List<string>();

        /// <summary>
        /// Appends this view's values and labels, in their current order, to the lists of a fresh
        /// DataEnum.
        /// </summary>
        public DataEnum ConvertToDataStructure()
        {
            var enumType = new DataEnum();
            enumType.Values.AddRange(Values);
            enumType.Labels.AddRange(Labels);

            return enumType;
        }

    }
}
