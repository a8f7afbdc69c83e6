namespace Dratavo.HelpDesk.Host.TestModule
{
    using System.Web.Http;
    using Dratavo.HelpDesk.Framework.SelfHost;

    /// <summary>
    /// The "echo" service: a module the system service can stop and start while the tests watch its API.
    /// </summary>
    public class EchoStartup : ServiceStartup
    {
        public override string ConfigSectionName => "echo";
    }

    [RoutePrefix("ping")]
    public class PingController : ApiController
    {
        [HttpGet, Route("")]
        public string Get()
        {
            return "pong";
        }
    }
}
