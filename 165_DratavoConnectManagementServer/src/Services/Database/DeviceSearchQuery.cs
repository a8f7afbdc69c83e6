/*
 * Groups device search conditions into one query, once as server-side expressions and once as the
 * JSON request body under "expressions".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public class DevicesSearchQuery
    {
        public List<DeviceSearchQueryExpression> Expressions;
    }

    public class DevicesSearchQueryDto
    {
        [JsonPropertyName("expressions")]
        public List<DeviceSearchQueryExpressionDto> Expressions { get; set; }
    }
}
