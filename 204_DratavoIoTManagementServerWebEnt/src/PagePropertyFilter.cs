/*
 * A filter on the value at a property path, compared with Equal unless another PageFilterOperation
 * is passed.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public record struct PagePropertyFilter(
        string[] Path,
        object Value,
        PageFilterOperation operation = PageFilterOperation.Equal
    );
}
