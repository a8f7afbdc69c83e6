namespace Dratavo.HelpDesk.Service.Contracts.Reporter
{
    using System.Runtime.Serialization;
    using Dratavo.HelpDesk.Framework.Configuration;

    /// <summary>
    /// Reporter search settings.
    /// </summary>
    [DataContract]
    public class ReporterSearchConfig
    {
        /// <summary>
        /// The most reporters a search returns, as stored (text).
        /// </summary>
        [DataMember(Name = "reporterSearchResultsMax")]
        [ConfigurationSetting("ReporterSearchConfig.ReporterSearchResultsMax")]
        public string ReporterSearchResultsMax { get; set; }
    }
}
