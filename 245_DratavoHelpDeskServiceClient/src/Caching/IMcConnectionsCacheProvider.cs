using Dratavo.HelpDesk.Framework.Caching;
using Dratavo.HelpDesk.Service.Contracts.Account;

namespace Dratavo.HelpDesk.Service.Client.Caching
{
    /// <summary>
    /// The cached MC connections by id.
    /// </summary>
    public interface IMcConnectionsCacheProvider : ICacheProvider<int, McConnectionModel>
    {
    }
}
