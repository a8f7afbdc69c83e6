using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object to compare two <see cref="McApplicationUserModel"/> usernames.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class McApplicationUserNameComparer : IEqualityComparer<McApplicationUserModel>
    {
        /// <summary>
        /// Two users are the same when Name, Domain and Kind match, ignoring case. Null strings
        /// compare as empty, so null and "" are equal. Two null users are equal, but one null user
        /// never equals a non-null one.
        /// </summary>
        public bool Equals(McApplicationUserModel x, McApplicationUserModel y)
        {
            if (x == null && y == null) { return true; }
            if (x == null || y == null) { return false; }
            
            return (string.Equals(x.Name ?? string.Empty, y.Name ?? string.Empty, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(x.Domain ?? string.Empty, y.Domain ?? string.Empty, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(x.Kind ?? string.Empty, y.Kind ?? string.Empty, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Only Name feeds the hash, upper-cased, which keeps it consistent with Equals. Users
        /// equal by Name, Domain and Kind always hash alike. A null Name hashes as empty, and a
        /// null user returns the fixed starting value.
        /// </summary>
        public int GetHashCode(McApplicationUserModel obj)
        {
            const int offsetBasis = unchecked((int)0x811c9dc5);
            const int prime = 0x01000193;

            var hashCode = offsetBasis;

            if (obj != null)
            {
                hashCode = (hashCode * prime) ^ (obj.Name ?? string.Empty).ToUpperInvariant().GetHashCode();
            }

            return hashCode;
        }
    }
}
