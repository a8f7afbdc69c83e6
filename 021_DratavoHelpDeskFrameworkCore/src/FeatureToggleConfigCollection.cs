/*
 * Republishes the XSight feature toggle collection under the HelpDesk namespace, adding no
 * members.
 */
namespace Dratavo.HelpDesk.Framework.Core
{
    public class FeatureToggleConfigCollection : global::Dratavo.XSight.Framework.Core.FeatureToggleConfigCollection
    {
    }
}
