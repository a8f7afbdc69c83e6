using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// The base class of all FilterEx elements that evaluates to a boolean.
/// </summary>
[System.Text.Json.Serialization.JsonConverter(typeof(FilterExBoolBaseConverter))]
public class FilterExBoolBase : FilterExBase
{
    /// <summary>
    /// Boolean nodes have their own converter, so a boolean slot can only be filled by a boolean
    /// node type.
    /// </summary>
    public FilterExBoolBase()
    {
    }
}
