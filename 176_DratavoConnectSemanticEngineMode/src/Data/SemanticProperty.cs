/*
 * Builds the engine's view of a device data point from its parsed form, turning the data type,
 * semantic tags and hide rules into model objects. The deserialization constructor sets only
 * DataType and leaves every other property at its default. All properties are read-only once the
 * object is built.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Parser;
using DataPoint = Dratavo.Connect.SemanticEngine.Parser.DataPoint;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <summary>
    ///     Summary of a Device Datapoint/properties
    /// </summary>
    public class SemanticProperty : ISemanticProperty
    {
        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public SemanticProperty(DataType dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// isAbstract is supplied by the caller, while IsActionAbstract comes from the data point's
        /// own flag, so the two values can differ.
        /// </summary>
        public SemanticProperty(DataPoint dataPoint, string domainId, bool isAbstract)
        {
            Id = dataPoint.LongId;
            DomainId = domainId;
            Name = dataPoint.name;
            // The factory chooses the concrete data type model for the parsed data type.
            DataType = DataTypeFactory.Create(dataPoint.DataType);
            // Tags and hide rules are null when the data point defines none. A non-null tag table
            // is built at once and throws if a tag value is duplicated.
            SemanticTagsTable = (dataPoint.SemanticTags != null) ? new SemanticTagsTable(dataPoint.SemanticTags) : null;
            // Description is always null when the property is built from a data point.
            Description = null;
            Writable = dataPoint.writable;
            Readable = dataPoint.readable;
            HideCondition = (dataPoint.Hide != null) ? new Hide.HideCondition(dataPoint.Hide) : null;
            IsAbstract = isAbstract;
            IsActionAbstract = dataPoint.isAbstract;

            // The list is assigned without being copied here.
            Overrides = dataPoint.overrides;
            
            SemanticType = dataPoint.semanticType;
            ConditionalConstantValue = dataPoint.ConditionalConstantValue;
        }

        /// <inheritdoc />
        public string Id { get; }

        /// <inheritdoc />
        public string DomainId { get; }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string Description { get; }

        /// <inheritdoc />
        public IDataType DataType { get; }

        /// <inheritdoc />
        public bool Readable { get; }

        /// <inheritdoc />
        public bool Writable { get; }

        /// <inheritdoc />
        public IHideCondition HideCondition { get; }

        /// <inheritdoc />
        public bool IsAbstract { get; }

        /// <inheritdoc />
        public bool IsActionAbstract { get; }

        /// <inheritdoc />
        public List<string> Overrides { get; }

        /// <inheritdoc />
        public DataPointSemanticType SemanticType { get; }

        /// <inheritdoc />
        public SemanticTagsTable SemanticTagsTable { get; }

        /// <inheritdoc />
        public Common.Definitions.DataTypes.ConditionalConstantValue ConditionalConstantValue { get; }
    }
}
