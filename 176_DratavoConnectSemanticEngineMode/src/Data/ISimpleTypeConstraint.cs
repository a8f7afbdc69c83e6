using System.Text.Json.Serialization;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// A constraint on the values of a simple type: a range or an enumeration.
    /// </summary>
    [JsonDerivedType(typeof(SimpleTypeRangeConstraint), typeDiscriminator: "SimpleTypeRangeConstraint")]
    [JsonDerivedType(typeof(SimpleTypeEnumConstraint), typeDiscriminator: "SimpleTypeEnumConstraint")]
    public interface ISimpleTypeConstraint
    {
    }
}
