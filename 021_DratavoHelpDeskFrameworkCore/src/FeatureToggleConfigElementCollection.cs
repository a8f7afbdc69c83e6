/*
 * Republishes the XSight element collection here; global:: avoids binding to this same-named
 * class.
 */
namespace Dratavo.HelpDesk.Framework.Core
{
    public class FeatureToggleConfigElementCollection : global::Dratavo.XSight.Framework.Core.FeatureToggleConfigElementCollection
    {
    }
}
