/*
 * Wraps an HTTP status code and headers together with a typed result. All three are set once in
 * the constructor and are only readable from outside, because their setters are private.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers.Common;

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
