namespace Dratavo.HelpDesk.Framework.Security.Extensions
{
    using System;
    using System.Globalization;
    using System.Security.Claims;
    using System.Security.Principal;

    public static class IdentityExtensions
    {
        /// <summary>
        /// Claim holding the user's UserInfo id, added by the account service at sign-in.
        /// </summary>
        public const string UserIdClaimType = "UserId";

        /// <summary>
        /// Gets the UserInfo id of the signed-in user.
        /// </summary>
        /// <exception cref="InvalidOperationException">The identity carries no UserId claim.</exception>
        public static int GetUserInfoId(this IIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            var claim = (identity as ClaimsIdentity)?.FindFirst(UserIdClaimType);
            if (claim == null)
            {
                throw new InvalidOperationException("The identity has no " + UserIdClaimType + " claim.");
            }

            return int.Parse(claim.Value, CultureInfo.InvariantCulture);
        }
    }
}
