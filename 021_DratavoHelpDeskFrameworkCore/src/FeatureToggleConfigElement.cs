/*
 * Republishes the XSight feature toggle element under the HelpDesk namespace, unchanged.
 */
namespace Dratavo.HelpDesk.Framework.Core
{
    public class FeatureToggleConfigElement : global::Dratavo.XSight.Framework.Core.FeatureToggleConfigElement
    {
    }
}
