using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Transform.Enums;

namespace Dratavo.XTSocket.Error.Validation.response;

internal class TypeMismatchException : ResponseException
{
    /// <summary>
    /// The message lists the property, the expected type, and the actual token and its runtime
    /// type.
    /// </summary>
    public TypeMismatchException(string property, ReturnType expected, JToken actual, XTSStatus status = XTSStatus.TYPE_MISMATCH)
        : base($"{property}: Expected Type: {expected} got {actual} of type {GetActualType(actual)}", status)
    {

    }
    
    private static string GetActualType(JToken? actual)
    {
        // For a JValue holding a value this reports the CLR type of the value; any other token
        // reports its JTokenType.
        if (actual is JValue jValue)
        {
            return jValue.Value?.GetType().ToString() ?? jValue.Type.ToString();
        }
        return actual.Type.ToString();
    }

}
