/*
 * Defines the service's configuration section: it adds a required mobiControlManager element, read
 * as a SystemCertificate, and an optional selfHost flag to ServiceConfigSection.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;

namespace Dratavo.HelpDesk.Service.RemoteControl
{
    [ExcludeFromCodeCoverage]
    public class RemoteControlServiceConfigSection : ServiceConfigSection
    {
        [ConfigurationProperty("mobiControlManager", IsRequired = true)]
        public SystemCertificate MobiControlManagerCertificate
        {
            // The property is declared as required, so configuration loading fails if the element
            // is absent.
            get { return (SystemCertificate) base["mobiControlManager"]; }
            set { base["mobiControlManager"] = value; }
        }

        [ConfigurationProperty("selfHost", IsRequired = false, DefaultValue = true)]
        public bool SelfHost
        {
            get { return (bool)base["selfHost"]; }
            set { base["selfHost"] = value; }
        }
    }
}
