using System;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <see cref="ILoginService" />
    internal sealed class LoginService : ILoginService
    {
        private const string ClassName = nameof(LoginService);
        private readonly IAuthService _authService;
        private readonly IUserService _userService;
        private readonly ITraceLogger _logger;

        public LoginService(IAuthService authService, IUserService userService, ITraceLogger logger)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns null, after logging, when the auth service yields no person or one with a blank
        /// email; otherwise makes that email current with the IDP login type.
        /// </summary>
        public async Task<DeviceUserPerson> LoginAsync(string consumeCode)
        {
            var person = await _authService.GetLoginDetails(consumeCode);
            if (person == null || string.IsNullOrWhiteSpace(person.Email))
            {
                _logger.Error($"{ClassName} Sign-in failed.");
                return null;
            }

            // An InvalidOperationException from SetCurrentUser is not caught here and reaches the
            // caller.
            _userService.SetCurrentUser(person.Email, AuthenticationType.IDP.ToString());
            return person;
        }
    }
}
