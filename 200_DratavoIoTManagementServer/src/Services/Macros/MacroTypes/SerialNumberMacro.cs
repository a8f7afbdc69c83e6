/*
 * Semantic macro for the SerialNumber type with a fixed fallback property id and the Unique flag.
 * A filter can hide it through ExcludeSerialNumberRelatedMacros before the inherited checks run.
 */
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public class SerialNumberMacro : SemanticTypeBasedMacro
    {
        public SerialNumberMacro(string key)
            : base(key, DataPointSemanticType.SerialNumber, "GenericDeviceState#serial-number", MacroTypeIds.Unique)
        {
        }

        public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
        {
            if (filteringContext != null)
            {
                if (filteringContext.ExcludeSerialNumberRelatedMacros)
                {
                    return false;
                }
            }

            return base.ApplicableTo(resolvingContext, filteringContext);
        }
    }
}
