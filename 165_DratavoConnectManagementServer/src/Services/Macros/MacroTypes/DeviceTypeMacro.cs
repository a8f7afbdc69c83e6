/*
 * Macro that resolves to the name of the device's type, looked up by DeviceTypeId in the in-memory
 * device type service.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public class DeviceTypeMacro : Macro
{
    public DeviceTypeMacro(string key, MacroTypeIds typeSetExtension = MacroTypeIds.None) : base(key)
    {
        TypesSet = MacroTypeIds.DeviceSpecial | typeSetExtension;
    }

    public override async Task<string> ResolveValueAsync(MacroResolvingContext context)
    {
        // An unknown type id gives a null entry, which ?.Name turns into null; an empty name is
        // also returned as null.
        var result = context.Environment.DeviceTypesInMemoryService.FindById(context.Device.DeviceTypeId)?.Name;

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
