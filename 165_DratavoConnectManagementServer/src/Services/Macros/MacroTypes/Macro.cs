/*
 * Base of all macro kinds: Id is the text written between separators, TypesSet carries the flags
 * filters test, and subclasses supply value resolution and the referenced device property.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public abstract class Macro
{
    public string Id { get; protected set; }
    public MacroTypeIds TypesSet { get; protected set; }
    public Macro(string key)
    {
        Id = key;
    }

    public abstract Task<string> ResolveValueAsync(MacroResolvingContext context);
    public abstract bool TryGetDevicePropertyId(MacroUseCase macroUseCase, [NotNullWhen(true)] out string propertyId);
    /// <summary>
    /// The default keeps every macro applicable; subclasses narrow it.
    /// </summary>
    public virtual bool ApplicableTo(MacroResolvingContext resolvingContext, MacroFilteringContext filteringContext)
    {
        return true;
    }
}
