/*
 * Maps the REST API contract onto an application configuration section, adding the help desk
 * security flag.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Configuration
{
    [ExcludeFromCodeCoverage]
    public class MobiControlRestApiConfigSection : RestApiConfigSection, IMobiControlRestApiConfig
    {
        /// <summary>
        /// If the attribute is omitted, the flag reads as true.
        /// </summary>
        [ConfigurationProperty("supportsHelpDeskSecurity", IsRequired = false, DefaultValue = true)]
        public bool SupportsHelpDeskSecurity
        {
            get { return (bool)base["supportsHelpDeskSecurity"]; }
            set { base["supportsHelpDeskSecurity"] = value; }
        }
    }
}
