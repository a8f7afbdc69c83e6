// Written from its caller: the UserInfo service module (its controller) is absent from the corpus.
// The migration tool only registers it with these three dependencies; none of its routes is called here.
namespace Dratavo.HelpDesk.Service.UserInfo.RestApi.Controllers
{
    using Dratavo.HelpDesk.Framework.RestApi.Controllers;
    using Dratavo.HelpDesk.Framework.SelfHost.LifetimeManagers;
    using Dratavo.HelpDesk.Service.UserInfo.RestApi.Providers;

    public class UserInfoController : BasicController
    {
        public UserInfoController(IUserInfoProvider userInfoProvider, IAutogenerateUserProvider autogenerateUserProvider, CacheLifetimeManager cacheLifetimeManager)
        {
            UserInfoProvider = userInfoProvider;
            AutogenerateUserProvider = autogenerateUserProvider;
            CacheLifetimeManager = cacheLifetimeManager;
        }

        private IUserInfoProvider UserInfoProvider { get; set; }

        private IAutogenerateUserProvider AutogenerateUserProvider { get; set; }

        private CacheLifetimeManager CacheLifetimeManager { get; set; }
    }
}
