/*
 * Macro that resolves to the name of the context device's type, looked up by DeviceTypeId in the
 * in-memory device type service.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public class DeviceTypeMacro : Macro
    {
        public DeviceTypeMacro(string key, MacroTypeIds typeSetExtension = MacroTypeIds.None)
            : base(key)
        {
            TypesSet = MacroTypeIds.DeviceSpecial | typeSetExtension;
        }

        public override async Task<string> ResolveValueAsync(MacroResolvingContext context)
        {
            // An unknown type id or an empty name gives null, so the template uses the default
            // value or keeps the placeholder.
            string result = context.Environment.DeviceTypesInMemoryService.FindById(context.Device.DeviceTypeId)?.Name;

            if (string.IsNullOrEmpty(result))
            {
                return default;
            }

            return result;
        }
    }
}
