using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    /// A data point from a device definition, with its type, access and hide rules.
    /// </summary>
    public interface ISemanticProperty
    {
        /// <summary>
        ///     The identifier
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The domain that defined this property.
        /// </summary>
        string DomainId { get; }

        /// <summary>
        ///     Gets the semantic type.
        /// </summary>
        /// <value>
        ///     The name for semantic processing.
        /// </value>
        string Name { get; }
        
        /// <summary>
        /// Can be null. Properties built from data points always leave it null.
        /// </summary>
        string Description { get; }

        /// <summary>
        ///     Gets the data type.
        /// </summary>
        /// <value>
        ///     The data type.
        /// </value>
        IDataType DataType { get; }

        /// <summary>
        ///     Returns whether the datapoint can be read or not.
        /// </summary>
        bool Readable { get; }

        /// <summary>
        ///     Returns whether the datapoint can be written or not.
        /// </summary>
        bool Writable { get; }

        /// <summary>
        ///     Returns the Hide condition of the datapoint relative to the selected device/protocol.
        /// </summary>
        IHideCondition HideCondition { get; }

        /// <summary>
        ///     Returns whether the datapoint is abstract or not
        /// </summary>
        bool IsAbstract { get; }

        /// <summary>
        ///     Returns whether the datapoint (used in action) is abstract or not
        /// </summary>
        bool IsActionAbstract { get; }

        /// <summary>
        ///     Returns whether the property overrides an abstract data point or not.This property overrides the datapoint
        ///     overridden.
        /// </summary>
        List<string> Overrides { get; }

        /// <summary>
        ///     The DataPoint Semantic Type
        /// </summary>
        DataPointSemanticType SemanticType { get; }

        /// <summary>
        /// Maps enumeration values to semantic tags. Null when none are defined.
        /// </summary>
        SemanticTagsTable SemanticTagsTable { get; }
        
        /// <summary>
        /// Returns the constantValue Conditions if defined.
        /// </summary>
        ConditionalConstantValue ConditionalConstantValue { get; }
    }
}
