/*
 * Semantic macro for the serial-number semantic type, with a fixed default property id and the
 * Unique flag, which a filter can switch off as a group.
 */
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public class SerialNumberMacro : SemanticTypeBasedMacro
{
    public SerialNumberMacro(string key) : base(key, DataPointSemanticType.SerialNumber, "GenericDeviceState#serial-number", MacroTypeIds.Unique)
    {
    }

    public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
    {
        // MacrosService sets this flag when any listed device type lacks a serial-number property.
        if ((filteringContext != null) && filteringContext.ExcludeSerialNumberRelatedMacros)
        {
            return false;
        }

        return base.ApplicableTo(resolvingContext, filteringContext);
    }
}
