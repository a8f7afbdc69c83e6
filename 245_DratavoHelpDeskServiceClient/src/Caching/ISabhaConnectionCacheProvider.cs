using Dratavo.HelpDesk.Framework.Caching;
using Dratavo.HelpDesk.Service.Contracts.Sabha;

namespace Dratavo.HelpDesk.Service.Client.Caching
{
    /// <summary>
    /// The cached Sabha connection configuration.
    /// </summary>
    public interface ISabhaConnectionCacheProvider : ICacheProvider<int, SabhaConnectionConfig>
    {
    }
}
