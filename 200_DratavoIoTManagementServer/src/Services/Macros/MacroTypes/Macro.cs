/*
 * Base for every macro kind. It has a key matched against placeholder ids, a TypesSet of flags, an
 * applicability check that defaults to true, and async resolution to a string.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public abstract class Macro
    {
        public string Id { get; protected set; }

        public MacroTypeIds TypesSet { get; protected set; }

        public Macro(string key)
        {
            Id = key;
        }

        public virtual bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
        {
            return true;
        }

        public abstract Task<string> ResolveValueAsync(MacroResolvingContext context);
    }
}
