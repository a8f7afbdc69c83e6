using System;
using Dratavo.HelpDesk.Service.Contracts.Reporter;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Service.Reporter.RestApi.Models
{
    /// <summary>
    /// Provides helper methods for converting objects to specific reporter service models.
    /// </summary>
    public static class ReporterExtensions
    {
        /// <summary>
        /// Converts a user info model object to the reporter model.
        /// </summary>
        /// <param name="userInfo">User info model object.</param>
        /// <returns>Reporter model.</returns>
        public static ReporterModel ToReporterModel(this UserInfoModel userInfo)
        {
            if (userInfo == null)
            {
                throw new ArgumentNullException(nameof(userInfo));
            }

            // An absent UserInfoId becomes -1, the value ToUserInfoModel(ReporterModel) treats as
            // "no id".
            return new ReporterModel
            {
                ReporterId = userInfo.UserInfoId ?? -1,
                FirstName = userInfo.FirstName,
                LastName = userInfo.LastName,
                Email = userInfo.Email,
                PhoneNumber = userInfo.PhoneNumber,
                FullName = userInfo.DisplayName,
                IsEditable = userInfo.IsEditable(),
                Kind = userInfo.UserType.ToString(),
                Name = userInfo.UserName,
                Domain = userInfo.Domain,
            };
        }

        /// <summary>
        /// Converts a new reporter model object to the user info model.
        /// </summary>
        /// <param name="newReporter">New reporter model object.</param>
        /// <returns>User info model.</returns>
        public static UserInfoModel ToUserInfoModel(this NewReporterModel newReporter)
        {
            if (newReporter == null)
            {
                throw new ArgumentNullException(nameof(newReporter));
            }

            // New reporters are always created as plain users; the id, user name and domain stay
            // unset.
            return new UserInfoModel
            {
                FirstName = newReporter.FirstName,
                LastName = newReporter.LastName,
                Email = newReporter.Email,
                PhoneNumber = newReporter.PhoneNumber,
                UserType = UserInfoType.User,
            };
        }

        /// <summary>
        /// Converts a reporter model object to the user info model.
        /// </summary>
        /// <param name="reporter">Reporter model object.</param>
        /// <returns>User info model.</returns>
        public static UserInfoModel ToUserInfoModel(this ReporterModel reporter)
        {
            if (reporter == null)
            {
                throw new ArgumentNullException(nameof(reporter));
            }

            var result = new UserInfoModel
            {
                FirstName = reporter.FirstName,
                LastName = reporter.LastName,
                Email = reporter.Email,
                PhoneNumber = reporter.PhoneNumber,
                UserName = reporter.Name,
                Domain = reporter.Domain
            };

            // -1 or any lower value leaves UserInfoId unset, so a reporter without an id
            // round-trips.
            if (reporter.ReporterId > -1)
            {
                result.UserInfoId = reporter.ReporterId;
            }

            UserInfoType userType;
            // Enum.TryParse is case sensitive here and also accepts numeric strings, so "3" parses
            // even if no member has that value.
            if (Enum.TryParse(reporter.Kind, out userType))
            {
                result.UserType = userType;
            }
            else
            {
                // An empty or null Kind defaults to User, while an unrecognised name becomes
                // Unknown, which IsEditable reports as not editable.
                result.UserType = string.IsNullOrEmpty(reporter.Kind)
                    ? UserInfoType.User
                    : UserInfoType.Unknown;
            }

            return result;
        }

        /// <summary>
        /// Checks if the user info is editable.
        /// </summary>
        /// <param name="userInfo">User info model object.</param>
        /// <returns>Flag indicating if the user info is editable.</returns>
        public static bool IsEditable(this UserInfoModel userInfo)
        {
            if (userInfo == null)
            {
                throw new ArgumentNullException(nameof(userInfo));
            }

            // Only User and ActiveDirectoryUser count as editable; every other type, Unknown
            // included, is read-only.
            return userInfo.UserType == UserInfoType.User || userInfo.UserType == UserInfoType.ActiveDirectoryUser;
        }
    }
}
