namespace Dratavo.Connect.ManagementServer.WebEntities
{
    using System.Collections.Generic;
    using Dratavo.Connect.Common;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    /// <summary>
    /// Describes where a certificate is bound: the component, the command to run and the target.
    /// </summary>
    public class CertificateBindingInfoView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateBindingInfoView"/> class.
        /// </summary>
        public CertificateBindingInfoView()
        {
            // Starts with an empty list, so a payload without "command" still yields a non-null
            // list.
            Command = new List<string>();
        }

        /// <summary>
        /// Gets or sets the component.
        /// </summary>
        /// <value>The component.</value>
        [JsonProperty("component")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ComponentType Component { get; set; }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        [JsonProperty("command")]
        public IList<string> Command { get; set; }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        [JsonProperty("target")]
        public string Target { get; set; }
    }
}
