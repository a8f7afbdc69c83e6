using System;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <see cref="IUserService" />
    internal sealed class UserService : IUserService
    {
        private readonly IUserProvider _userProvider;
        private readonly IUserInfo _userInfo;

        public UserService(IUserProvider userProvider, IUserInfo userInfo)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _userInfo = userInfo ?? throw new ArgumentNullException(nameof(userInfo));
        }

        /// <summary>
        /// Adds the user when missing, then reads the id. A negative id throws
        /// InvalidOperationException and leaves the current user unchanged; otherwise the id is
        /// stored and returned.
        /// </summary>
        public long SetCurrentUser(string email, string loginType)
        {
            if (!_userProvider.IsUserExists(email, loginType))
            {
                _userProvider.AddUser(email, loginType);
            }

            var userId = _userProvider.GetUserId(email, loginType);
            if (userId < 0)
            {
                throw new InvalidOperationException($"User {email} could not be registered.");
            }

            _userInfo.UserId = userId;
            return userId;
        }
    }
}
