/*
 * Configuration-bound pieces of a ValraNix address, namely transport, host, port and path, each
 * with a declared default.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract]
    public class ValraNixUriParts
    {

        [DefaultValue("localhost"), ConfigurationSetting("ValraNix.Host"), DataMember(Name = "host")]
        public string Host { get; set; }

        [DefaultValue("https"), ConfigurationSetting("ValraNix.Transport"), DataMember(Name = "transport")]
        public string Transport { get; set; }

        [DefaultValue("/sotixsight"), ConfigurationSetting("ValraNix.Path"), DataMember(Name = "path")]
        public string Path { get; set; }

        [DefaultValue(443), ConfigurationSetting("ValraNix.Port"), DataMember(Name = "port")]
        public int Port { get; set; }

        /// <summary>
        /// The URL is rebuilt on every read and is not serialized. With the declared defaults the
        /// result carries no port, because 443 is the https default. A port outside -1 to 65535
        /// throws.
        /// </summary>
        public string Url => new UriBuilder(Transport, Host, Port, Path).Uri.AbsoluteUri;
    }
}
