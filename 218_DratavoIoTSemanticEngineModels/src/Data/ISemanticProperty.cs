/*
 * Read-only description of one data point: identity, domain, data type, read and write flags, hide
 * rule, both abstract flags, overridden ids, semantic type and tags. SemanticProperty fills it
 * from a parsed data point.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface ISemanticProperty
    {
        string Id { get; }

        string DomainId { get; }

        string Name { get; }

        string Description { get; }

        IDataType DataType { get; }

        bool Readable { get; }

        bool Writable { get; }

        IHideCondition HideCondition { get; }

        bool IsAbstract { get; }

        bool IsActionAbstract { get; }

        List<string> Overrides { get; }

        DataPointSemanticType SemanticType { get; }

        SemanticTagsTable SemanticTagsTable { get; }
    }
}
