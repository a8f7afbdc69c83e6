/*
 * Macro that resolves to the Id of the device in the resolving context, rendered as text, and
 * reports no device property.
 */
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Cache;

namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public class DeviceIdMacro : Macro
{
    public DeviceIdMacro(string key, MacroTypeIds typeSetExtension = MacroTypeIds.None) : base(key)
    {
        TypesSet = MacroTypeIds.DeviceSpecial | typeSetExtension;
    }

    public override async Task<string> ResolveValueAsync(MacroResolvingContext context)
    {
        // With no device the result is null; empty text is also turned into null so the template
        // uses its default.
        var result = context.Device?.Id.ToString();

        if (string.IsNullOrEmpty(result))
        {
            return null;        
        }

        return result;
    }

    public override bool TryGetDevicePropertyId(MacroUseCase macroUseCase, out string propertyId)
    {
        propertyId = null;
        return false;
    }
}
