// Written from its callers: the UserInfo service module (its providers) is absent from the corpus.
// The migration tool searches users (local records first, then MobiControl) and creates the missing ones.
namespace Dratavo.HelpDesk.Service.UserInfo.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.MobiControl;
    using Dratavo.HelpDesk.Service.Contracts.Email;
    using Dratavo.HelpDesk.Service.Contracts.UserInfo;
    using Dratavo.HelpDesk.Service.UserInfo.Database.Interface;

    public interface IUserInfoProvider
    {
        Task<IEnumerable<UserInfoModel>> SearchUsers(string searchText, string memberOf, int? skip, int? take, bool searchByUserName, bool searchByEmail);

        Task<UserInfoModel> CreateUser(UserInfoModel user);
    }

    public interface IAutogenerateUserProvider
    {
        UserInfoModel FromEmailAddress(EmailAddressModel emailAddress);
    }

    public interface IExternalUserInfoProvider
    {
        Task<IEnumerable<UserInfoModel>> SearchUsers(string searchText, string memberOf);
    }

    public interface IFilterUserInfoProvider
    {
        IEnumerable<UserInfoModel> Filter(IEnumerable<UserInfoModel> users, string searchText, bool searchByUserName, bool searchByEmail);
    }

    /// <summary>
    /// Merges local records with MobiControl's. A search inserts any external user who is missing
    /// locally, so searching writes to the database.
    /// </summary>
    public class UserInfoProvider : IUserInfoProvider
    {
        public UserInfoProvider(IUserInfoDataProvider dataProvider, IExternalUserInfoProvider externalProvider, IFilterUserInfoProvider filterProvider)
        {
            DataProvider = dataProvider;
            ExternalProvider = externalProvider;
            FilterProvider = filterProvider;
        }

        private IUserInfoDataProvider DataProvider { get; set; }

        private IExternalUserInfoProvider ExternalProvider { get; set; }

        private IFilterUserInfoProvider FilterProvider { get; set; }

        public async Task<IEnumerable<UserInfoModel>> SearchUsers(string searchText, string memberOf, int? skip, int? take, bool searchByUserName, bool searchByEmail)
        {
            // Local rows come first, and newly created users are added after them.
            var users = DataProvider.Search(searchText, searchByUserName, searchByEmail).Select(ToModel).ToList();

            // Users known only to MobiControl are stored locally, so every result has a UserInfoId.
            var external = FilterProvider.Filter(await ExternalProvider.SearchUsers(searchText, memberOf), searchText, searchByUserName, searchByEmail);
            // Matched by user name only, ignoring case and domain. The list is taken before
            // inserting, so two external entries with the same name are both created.
            foreach (var user in external.Where(e => !users.Any(u => string.Equals(u.UserName, e.UserName, StringComparison.OrdinalIgnoreCase))).ToList())
            {
                // Each call inserts a row, so a failure part way leaves the earlier users stored.
                users.Add(await CreateUser(user));
            }

            // Paging applies after merging. Null skip starts at 0, and null take returns the rest.
            // For example, 12 users with skip 10 and take 5 give 2.
            IEnumerable<UserInfoModel> result = users.Skip(skip ?? 0);
            return take.HasValue ? result.Take(take.Value).ToList() : result.ToList();
        }

        public Task<UserInfoModel> CreateUser(UserInfoModel user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // UserType is stored as the enum name, and ToModel parses it back. The id is left for
            // Insert to set.
            var data = new UserInfoData
            {
                UserType = user.UserType.ToString(),
                UserName = user.UserName,
                Domain = user.Domain,
                Sid = user.Sid,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                DisplayName = user.DisplayName,
                PhoneNumber = user.PhoneNumber
            };
            DataProvider.Insert(data);
            // The insert runs synchronously, so its exceptions are thrown by the call itself, not
            // through the returned task.
            return Task.FromResult(ToModel(data));
        }

        private static UserInfoModel ToModel(UserInfoData data)
        {
            UserInfoType userType;
            // A null or unparsable UserType becomes UserInfoType.Unknown instead of throwing.
            return new UserInfoModel
            {
                UserInfoId = data.UserInfoId,
                UserType = Enum.TryParse(data.UserType, out userType) ? userType : UserInfoType.Unknown,
                UserName = data.UserName,
                Domain = data.Domain,
                Sid = data.Sid,
                Email = data.Email,
                FirstName = data.FirstName,
                LastName = data.LastName,
                DisplayName = data.DisplayName,
                PhoneNumber = data.PhoneNumber
            };
        }
    }

    public class ExternalUserInfoProvider : IExternalUserInfoProvider
    {
        public ExternalUserInfoProvider(IMcPublicService mcPublicService)
        {
            McPublicService = mcPublicService;
        }

        private IMcPublicService McPublicService { get; set; }

        public async Task<IEnumerable<UserInfoModel>> SearchUsers(string searchText, string memberOf)
        {
            var users = await McPublicService.SearchUsers(searchText, memberOf);
            // A null answer yields an empty list. A user with an LDAP connection name is an Active
            // Directory user. UserInfoId stays 0 until the user is stored.
            return (users ?? Enumerable.Empty<Framework.Client.MobiControl.Models.McApplicationUserModel>()).Select(u => new UserInfoModel
            {
                UserType = string.IsNullOrEmpty(u.LdapConnectionName) ? UserInfoType.User : UserInfoType.ActiveDirectoryUser,
                UserName = u.Name,
                Domain = u.Domain,
                Sid = u.Sid,
                Email = u.EmailAddress,
                FirstName = u.FirstName,
                LastName = u.LastName,
                DisplayName = u.DisplayName,
                PhoneNumber = u.PhoneNumber
            }).ToList();
        }
    }

    public class FilterUserInfoProvider : IFilterUserInfoProvider
    {
        public IEnumerable<UserInfoModel> Filter(IEnumerable<UserInfoModel> users, string searchText, bool searchByUserName, bool searchByEmail)
        {
            // Every string contains the empty string, so with no search text all users whose
            // checked field is non-null pass.
            searchText = searchText ?? string.Empty;
            return users.Where(u =>
                (searchByUserName && u.UserName != null && u.UserName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) ||
                (searchByEmail && u.Email != null && u.Email.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }

    public class AutogenerateUserProvider : IAutogenerateUserProvider
    {
        public UserInfoModel FromEmailAddress(EmailAddressModel emailAddress)
        {
            // An empty address is rejected with ArgumentNullException too, not only a null model.
            if (emailAddress == null || string.IsNullOrEmpty(emailAddress.Address))
            {
                throw new ArgumentNullException(nameof(emailAddress));
            }

            // A user made from an e-mail address is named after it; the display name is the sender's name, else the local part.
            var localPart = emailAddress.Address.Split('@')[0];
            // Split keeps the text before the first '@'. An address without '@' is used whole as
            // the display name.
            return new UserInfoModel
            {
                UserType = UserInfoType.User,
                UserName = emailAddress.Address,
                Email = emailAddress.Address,
                DisplayName = string.IsNullOrEmpty(emailAddress.Name) ? localPart : emailAddress.Name
            };
        }
    }
}
