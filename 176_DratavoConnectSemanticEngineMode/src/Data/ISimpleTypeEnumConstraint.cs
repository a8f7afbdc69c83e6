using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// An enumeration constraint. Labels, when present, match the values position by position.
    /// </summary>
    public interface ISimpleTypeEnumConstraint : ISimpleTypeConstraint
    {

        /// <summary>
        ///     The allowable values
        /// </summary>
        IReadOnlyList<string> AvailableValues { get; }

        /// <summary>
        ///     The labels of allowable values if provided.
        /// </summary>
        IReadOnlyList<string> AvailableLabels { get; }

    }
}
