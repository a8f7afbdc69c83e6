// Stands in for Microsoft.Owin.Security.AuthenticationProperties of the Microsoft.Owin package: the issue and expiry
// times and free-form values that travel with an authentication ticket.
namespace Microsoft.Owin.Security
{
    using System;
    using System.Collections.Generic;

    public class AuthenticationProperties
    {
        public AuthenticationProperties()
        {
            Dictionary = new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public IDictionary<string, string> Dictionary { get; private set; }

        public DateTimeOffset? IssuedUtc { get; set; }

        public DateTimeOffset? ExpiresUtc { get; set; }
    }
}
