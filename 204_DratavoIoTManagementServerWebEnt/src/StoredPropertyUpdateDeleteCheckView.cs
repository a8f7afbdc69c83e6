namespace Dratavo.IoT.ManagementServer.WebEntities
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    /// <summary>
    /// Class StoredPropertyUpdateDeleteCheckView.
    /// </summary>
    public class StoredPropertyUpdateDeleteCheckView
    {
        /// <summary>
        /// Gets or sets the RuleIdNameDictionary.
        /// </summary>
        /// <value>Id name dictionary.</value>
        [JsonProperty("ruleIdNameDictionary")]
        public Dictionary<int, string> RuleIdNameDictionary { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Gets or sets the ActionConfigIdNameDictionary.
        /// </summary>
        /// <value>Id name dictionary.</value>
        [JsonProperty("actionConfigIdNameDictionary")]
        public Dictionary<int, string> ActionConfigIdNameDictionary { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Gets or sets the DeviceIdNameDictionary.
        /// </summary>
        /// <value>Id name dictionary.</value>
        [JsonProperty("deviceIdNameDictionary")]
        public Dictionary<int, string> DeviceIdNameDictionary { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Gets or sets the ReportIdNameDictionary.
        /// </summary>
        /// <value>Id name dictionary.</value>
        [JsonProperty("reportIdNameDictionary")]
        public Dictionary<int, string> ReportIdNameDictionary { get; set; } = new Dictionary<int, string>();
    }
}
