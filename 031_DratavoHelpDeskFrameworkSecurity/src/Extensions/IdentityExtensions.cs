namespace Dratavo.HelpDesk.Framework.Security.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;

    public static class IdentityExtensions
    {
        /// <summary>
        /// Claim holding the user's UserInfo id, added by the account service at sign-in.
        /// </summary>
        public const string UserIdClaimType = "UserId";

        public const string GroupIdClaimType = "GroupId";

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

        /// <summary>
        /// The ids of the groups the identity belongs to ("GroupId" claims, each one id or several separated by commas).
        /// </summary>
        public static IEnumerable<int> GetGroupIds(this ClaimsIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            return identity.FindAll(GroupIdClaimType)
                .SelectMany(claim => claim.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(groupId => int.Parse(groupId, CultureInfo.InvariantCulture))
                .ToList();
        }
    }
}
