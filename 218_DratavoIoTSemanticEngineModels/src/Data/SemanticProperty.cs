/*
 * Builds the read-only property model from a parsed data point. Ids, name, flags and semantic type
 * are copied, and DataTypeFactory builds the data type. Semantic tags and hide rules are wrapped
 * only when present and are otherwise left null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SemanticProperty : ISemanticProperty
    {
        [JsonConstructor]
        public SemanticProperty(DataType dataType) {
            this.DataType = dataType;
        }

        /// <summary>
        /// The caller's isAbstract sets IsAbstract, while the data point's own isAbstract flag goes
        /// to IsActionAbstract. The two flags are set independently.
        /// </summary>
        public SemanticProperty(DataPoint dataPoint, string domainId, bool isAbstract)
        {
            Id = dataPoint.LongId;
            DomainId = domainId;
            Name = dataPoint.name;
            DataType = DataTypeFactory.Create(dataPoint.DataType);
            SemanticTagsTable = dataPoint.SemanticTags != null
                ? new SemanticTagsTable(dataPoint.SemanticTags)
                : null;
            // Description is never taken from the data point, so it is null for every property
            // built with this constructor.
            Description = null;
            Writable = dataPoint.writable;
            Readable = dataPoint.readable;
            HideCondition = dataPoint.Hide != null ? new HideCondition(dataPoint.Hide) : null;
            IsAbstract = isAbstract;
            IsActionAbstract = dataPoint.isAbstract;
            // Overrides holds the data point's own list reference, not a copy.
            Overrides = dataPoint.overrides;
            SemanticType = dataPoint.semanticType;
        }

        public string Id { get; }

        public string DomainId { get; }

        public string Name { get; }

        public string Description { get; }

        public IDataType DataType { get; }

        public bool Readable { get; }

        public bool Writable { get; }

        public IHideCondition HideCondition { get; }

        public bool IsAbstract { get; }

        public bool IsActionAbstract { get; }

        public List<string> Overrides { get; }

        public DataPointSemanticType SemanticType { get; }

        public SemanticTagsTable SemanticTagsTable { get; }
    }
}
