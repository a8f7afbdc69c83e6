/*
 * Macro whose value is the next number from the shared counter named by CounterId, carrying the
 * Counter type flag.
 */
using Dratavo.IoT.ManagementServer.DataStructures;
using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public class CounterBasedMacro : Macro
    {
        public MacrosCounterId? CounterId { get; protected set; }

        public CounterBasedMacro(string key, MacrosCounterId counterId, MacroTypeIds typeSetExtension = MacroTypeIds.None)
            : base(key)
        {
            CounterId = counterId;
            TypesSet = MacroTypeIds.Counter | typeSetExtension;
        }

        /// <summary>
        /// Each resolve asks the counter strategy for the next value, so two resolves give
        /// different numbers. A null CounterId is logged and returns null, which the template
        /// treats as unresolved.
        /// </summary>
        public async override Task<string> ResolveValueAsync(MacroResolvingContext context)
        {
            if (CounterId == null)
            {
                context.Environment.Log.Error("Macro {S} is misconfigured: CounterId is null but it is mandatory", Id);
                return default;
            }

            ulong value = await context.Environment.CounterSyncStrategy.GetNextValueAsync(CounterId.Value);
            return value.ToString();
        }

        /// <summary>
        /// Ignores the resolving context; only a filter with the Counter flag in ExludeMacroTypeIds
        /// hides it.
        /// </summary>
        public override bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
        {
            if (filteringContext != null)
            {
                if (filteringContext.ExludeMacroTypeIds.HasFlag(MacroTypeIds.Counter))
                 {
                    return false;
                }
            }

            return true;
        }
    }
}
