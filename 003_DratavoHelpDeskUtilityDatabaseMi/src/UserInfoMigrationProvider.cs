using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Contracts.Email;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using Dratavo.HelpDesk.Service.UserInfo.RestApi.Providers;

namespace Dratavo.HelpDesk.Utility.DatabaseMigration
{
    /// <summary>
    /// Provider which handles all user information migration functionality
    /// </summary>
    public class UserInfoMigrationProvider : IUserInfoMigrationProvider
    {
        #region Constants
        /// <summary>
        /// Define Log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserInfoMigrationProvider));
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the user information provider.
        /// </summary>
        /// <value>
        /// User Information Provider.
        /// </value>
        private IUserInfoProvider UserInfoProvider { get; set; }

        /// <summary>
        /// Gets or sets the autogenerate User provider.
        /// </summary>
        /// <value>
        /// Autogenerate User Provider.
        /// </value>
        private IAutogenerateUserProvider AutogenerateUserProvider { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="UserInfoMigrationProvider"/> class.
        /// </summary>
        /// <param name="userInfoProvider">The user information provider.</param>
        /// <param name="autogenerateUserProvider">The autogenerate user provider.</param>
        public UserInfoMigrationProvider(IUserInfoProvider userInfoProvider,
            IAutogenerateUserProvider autogenerateUserProvider)
        {
            UserInfoProvider = userInfoProvider;
            AutogenerateUserProvider = autogenerateUserProvider;
        }
        #endregion

        /// <summary>
        /// Gets the user information by user names.
        /// </summary>
        /// <param name="userNames">The user names.</param>
        /// <returns>
        /// User Information.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">userNames</exception>
        public IEnumerable<UserInfoModel> GetUserInfoByUserName(IEnumerable<string> userNames)
        {
            if (userNames == null)
            {
                throw new ArgumentNullException(nameof(userNames));
            }

            IList<UserInfoModel> userInfoModels = new List<UserInfoModel>();

            foreach (string userName in userNames)
            {
                // Null or empty names are skipped without adding anything, so the result can have
                // fewer entries than the input.
                if (!userName.IsNullOrEmpty())
                {
                    try
                    {
                        // .Result blocks until the async search completes. A failure arrives
                        // wrapped in AggregateException, which the catch below logs and rethrows.
                        IEnumerable<UserInfoModel> listUsers = GetUserInfo(userName).Result;

                        // The search also matches e-mail, so only a case-insensitive exact
                        // user-name match counts as found.
                        var user = listUsers.FirstOrDefault(u =>
                            !u.UserName.IsNullOrEmpty() &&
                            u.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase));

                        if (user == null)
                        {
                            // Only the name and an Unknown type are supplied, so the created
                            // record leaves all other fields to the provider.
                            const UserInfoType userType = UserInfoType.Unknown; //let the service discover NTLM vs UPN type
                            Log.Debug("User not found in cache or from external sources.  Manually creating user.");
                            var newUser = new UserInfoModel { UserName = userName, UserType = userType };
                            // A name that appears twice in the input adds two entries to the
                            // result. Whether the second lookup finds the first one's record
                            // depends on the provider.
                            user = CreateUser(newUser).Result;
                        }
                        userInfoModels.Add(user);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Problem getting and/or creating user record: " + userName +
                                  " with error message: " + ex.Message);
                        // One failing name stops the whole batch; users created earlier in the
                        // loop are not rolled back.
                        throw;
                    }
                }
            }

            return userInfoModels;
        }

        /// <summary>
        /// Gets the user information by email address.
        /// </summary>
        /// <param name="emails">The Emails.</param>
        /// <returns>
        /// User Information.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">emails</exception>
        public IEnumerable<UserInfoModel> GetUserInfoByEmail(IEnumerable<string> emails)
        {
            if (emails == null)
            {
                throw new ArgumentNullException(nameof(emails));
            }

            IList<UserInfoModel> userInfoModels = new List<UserInfoModel>();

            foreach (string email in emails)
            {
                if (!email.IsNullOrEmpty())
                {
                    try
                    {
                        IEnumerable<UserInfoModel> listUsers = GetUserInfo(email).Result;

                        // A match by user name alone is not enough here; the record's e-mail must
                        // equal the input, ignoring case.
                        var user = listUsers.FirstOrDefault(u =>
                            !u.Email.IsNullOrEmpty() &&
                            u.Email.Equals(email, StringComparison.OrdinalIgnoreCase));

                        if (user == null)
                        {
                            Log.Debug("User not found in cache or from external sources.  Manually creating user.");
                            var emailAddressModel = new EmailAddressModel { Address = email };

                            user = AutogenerateUserProvider.FromEmailAddress(emailAddressModel);
                            user = CreateUser(user).Result;
                        }
                        userInfoModels.Add(user);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Problem getting and/or creating user record: " + email +
                                  " with error message: " + ex.Message);
                        throw;
                    }
                }
            }

            return userInfoModels;
        }

        /// <summary>
        /// Gets the user information.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <returns>
        /// The User Information.
        /// </returns>
        private async Task<IEnumerable<UserInfoModel>> GetUserInfo(string searchText)
        {
            // The null arguments leave the other search filters unset. The search covers both user
            // name and e-mail, and the callers filter the results afterwards.
            return await UserInfoProvider.SearchUsers(searchText, null, null,
                null, searchByUserName: true, searchByEmail: true);
        }

        /// <summary>
        /// Creates the user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>
        /// User Model.
        /// </returns>
        private async Task<UserInfoModel> CreateUser(UserInfoModel user)
        {
            return await UserInfoProvider.CreateUser(user);
        }

    }
}
