namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Input represents Input in web Contract
    /// </summary>
    public class InputView
    {
        /// <summary>
        /// Not read or written by any member of this class.
        /// </summary>
        private List<string> temp_values;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputView" /> class.
        /// </summary>
        public InputView()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="InputView" /> from <see cref="DataStructures.SystemComponentEntities.Input" />
        /// </summary>
        /// <param name="input">Data structure</param>
        public InputView(DataStructures.SystemComponentEntities.Input input)
        {
            Id = input.Id;
            Values = input.Values;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }
        
        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        /// <value>The input.</value>
        [JsonProperty("values")]
        [JsonPropertyName("values")]
        public List<string> Values { get; set; }
        
        /// <summary>
        /// Is secret present for this input or not.
        /// </summary>
        [JsonProperty("secretPresent")]
        [JsonPropertyName("secretPresent")]
        public bool? SecretPresent { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Renders as id=v1,v2. For example, Id "mode" with values "a" and "b" gives
            // "mode=a,b".
            return Id + "=" + string.Join(",", Values ?? new List<string>());
        }
    }
}
