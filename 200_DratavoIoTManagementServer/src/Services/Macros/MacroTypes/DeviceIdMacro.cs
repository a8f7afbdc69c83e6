/*
 * Macro that resolves to the string form of the context device's Id, returning null when there is
 * no device or the text is empty, so the template falls back.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public class DeviceIdMacro : Macro
    {
        public DeviceIdMacro(string key, MacroTypeIds typeSetExtension = MacroTypeIds.None)
            : base(key)
        {
            TypesSet = MacroTypeIds.DeviceSpecial | typeSetExtension;
        }

        public override async Task<string> ResolveValueAsync(MacroResolvingContext context)
        {
            string result = context.Device?.Id.ToString();

            if (string.IsNullOrEmpty(result))
            {
                return default;
            }

            return result;
        }
    }
}
