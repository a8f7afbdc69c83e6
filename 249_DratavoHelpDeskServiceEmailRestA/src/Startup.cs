using Dratavo.HelpDesk.Framework.SelfHost;

namespace Dratavo.HelpDesk.Service.Email.RestApi
{
    /// <summary>
    /// Self-hosted service bootstrapper for the "email" API.
    /// </summary>
    public class Startup : ServiceStartup
    {
        public const string ServiceName = "email";

        public override string ConfigSectionName => ServiceName;

        // The framework's message receiver takes the module's messenger from its container.
        public override bool UseDependencyResolver => true;
    }
}
