/*
 * Condition contract whose Apply maps an input value to an allowed one. JSON polymorphism handles
 * range and enumeration conditions by type name.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    [JsonDerivedType(typeof(RangeCondition), typeDiscriminator: nameof(RangeCondition))]
    [JsonDerivedType(typeof(EnumCondition), typeDiscriminator: nameof(EnumCondition))]
    public interface ICondition
    {
        string Expression { get; set; }

        string Apply(string value);

        ICondition Clone();
    }
}
