/*
 * Range constraint whose minimum and maximum bounds are kept as text.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface ISimpleTypeRangeConstraint : ISimpleTypeConstraint
    {
        string MinValue { get; }

        string MaxValue { get; }
    }
}
