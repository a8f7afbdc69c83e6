namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// The macro list of values view.
    /// </summary>
    public class ListOfValuesView
    {
        /// <summary>
        /// Gets or sets the list of values.
        /// </summary>
        [JsonProperty("value")]
        [JsonPropertyName("value")]
        public List<string> Value { get; } = new List<string>();

        /// <summary>
        /// Creates instance of ListOfValuesView.
        /// </summary>
        /// <param name="listOfValues">The ListOfValuesView to initialize from.</param>
        public ListOfValuesView(ProtocolDefinitions.Models.Actions.ListOfValues listOfValues)
        {
            // The getter has no setter, so this constructor is the only place Value can be
            // replaced. A null listOfValues leaves Value null instead of the empty list from the
            // initializer.
            Value = listOfValues?.Value;
        }
    }
}
