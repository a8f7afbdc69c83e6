/*
 * Generic property macro bound to one fixed property id, so its key can differ from the property
 * it reads and it passes filtering without a placeholder.
 */
namespace Dratavo.Connect.ManagementServer.Services.Macros.MacroTypes;

public class PropertyBasedMacro : PropertyBasedGenericMacro
{
    public string ReferencedPropertyId { get; protected set;  }

    public PropertyBasedMacro(string key, string referencedPropertyId, MacroTypeIds typeSetExtension = MacroTypeIds.None) : base(key, typeSetExtension)
    {        
        this.ReferencedPropertyId = referencedPropertyId;
    }

    protected override string GetPropertyId(MacroUseCase macroUseCase)
    {
        return ReferencedPropertyId;
    }
}
