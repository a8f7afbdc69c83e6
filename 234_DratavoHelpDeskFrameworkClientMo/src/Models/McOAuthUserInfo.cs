/*
 * Result of GetOAuthUserInfo: user name, domain and a session id string.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    [ExcludeFromCodeCoverage]
    public class McOAuthUserInfo
    {
        public string Name { get; set; }

        public string McSessionId { get; set; } 

        public string Domain { get; set; }
    }
}
