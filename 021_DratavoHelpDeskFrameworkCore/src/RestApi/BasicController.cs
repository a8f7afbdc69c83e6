namespace Dratavo.HelpDesk.Framework.RestApi.Controllers
{
    using System.Web.Http;

    /// <summary>
    /// Base of the HelpDesk Web API controllers.
    /// </summary>
    public abstract class BasicController : ApiController
    {
    }
}
