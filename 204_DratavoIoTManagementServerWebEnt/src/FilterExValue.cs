/*
 * Base for FilterEx value nodes such as identifiers. It adds no members and only routes
 * System.Text.Json through FilterExValueConverter.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities;

[System.Text.Json.Serialization.JsonConverter(typeof(FilterExValueConverter))]
public class FilterExValue : FilterExBase
{
    public FilterExValue()
    {
    }
}
