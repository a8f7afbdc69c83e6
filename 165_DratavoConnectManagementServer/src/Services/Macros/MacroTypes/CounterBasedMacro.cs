/*
 * Macro that resolves to the next value of a numbered counter obtained from the counter sync
 * strategy in the resolving environment, so each resolution advances the counter; it reports no
 * device property and drops out of filtering that excludes counter types.
 */
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.ManagementServer.DataStructures;

namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public class CounterBasedMacro : Macro
{
    public MacrosCounterId? CounterId { get; protected set; }

    public CounterBasedMacro(string key, MacrosCounterId counterId, MacroTypeIds typeSetExtension = MacroTypeIds.None) : base(key)
    {
        CounterId = counterId;
        // TypesSet always includes Counter, plus any extra flags passed in.
        TypesSet = MacroTypeIds.Counter | typeSetExtension;
    }

    public override async Task<string> ResolveValueAsync(MacroResolvingContext context)
    {
        if (!CounterId.HasValue)
        {
            // Returning null makes the template fall back to the default value or leave the
            // placeholder.
            context.Environment.Log.Error("Macro {S} is misconfigured: CounterId is null but it is mandatory", Id);
            return null;
        }

        var counter = await context.Environment.CounterSyncStrategy.GetNextValueAsync(CounterId.Value);
        return counter.ToString();
    }

    public override bool TryGetDevicePropertyId(MacroUseCase macroUseCase, out string propertyId)
    {
        propertyId = null;
        return false;
    }

    public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext) 
    {
        if ((filteringContext != null) && filteringContext.ExludeMacroTypeIds.HasFlag(MacroTypeIds.Counter))
        {
            return false;
        }

        return true;
    }
}
