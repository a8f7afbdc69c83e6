/*
 * Immutable carrier for an HTTP status code, response headers and a typed result. The setters are
 * private, so these values are set only through the constructor.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers.Common;

public class SwaggerResponse<TResult>
{
    public SwaggerResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result)
    {
        StatusCode = statusCode;
        Headers = headers;
        Result = result;
    }

    public int StatusCode { get; private set; }
    public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; private set; }

    public TResult Result { get; private set; }
}
