/*
 * Property macro bound to a fixed property id, so it reads ReferencedPropertyId whatever the
 * placeholder text and can pass ApplicableTo without a resolving context.
 */
namespace Dratavo.IoT.ManagementServer.Services.Macros.MacroTypes
{
    public class PropertyBasedMacro : PropertyBasedGenericMacro
    {
        public string ReferencedPropertyId { get; protected set; }

        public PropertyBasedMacro(string key, string referencedPropertyId, MacroTypeIds typeSetExtension = MacroTypeIds.None)
            : base(key, typeSetExtension)
        {
            ReferencedPropertyId = referencedPropertyId;
        }

        protected override string GetPropertyId(MacroResolvingContext resolvingContext)
        {
            return ReferencedPropertyId;
        }
    }
}
