/*
 * Makes the base OAuth configuration section available in this namespace, adding no members; its
 * empty constructor only runs the base parameterless one.
 */
namespace Dratavo.HelpDesk.Framework.Security.Models
{
    public class OAuthConfigSection : global::Dratavo.XSight.Framework.Security.Models.OAuthConfigSection
    {
        public OAuthConfigSection()
        {
        }
    }
}
