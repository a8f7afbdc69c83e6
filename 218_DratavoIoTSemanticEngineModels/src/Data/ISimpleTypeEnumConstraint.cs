/*
 * Enumeration constraint: allowed values, with labels aligned to them by position.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface ISimpleTypeEnumConstraint : ISimpleTypeConstraint
    {
        IReadOnlyList<string> AvailableValues { get; }

        IReadOnlyList<string> AvailableLabels { get; }
    }
}
