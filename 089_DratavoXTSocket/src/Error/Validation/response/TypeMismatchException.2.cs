/*
 * Response error describing a property whose value does not have the expected return type.
 */
using Dratavo.XTSocket.Transform.enums;
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Error.validation.response;

public class TypeMismatchException : ResponseException
{
    public TypeMismatchException(
        string property,
        ReturnType expected, JToken actual,
        XTSStatus status = XTSStatus.TYPE_MISMATCH
    )
        : base($"{property}: Expected Type: {expected} got {actual} of type {GetActualType(actual)}", status)
    {}

    /// <summary>
    /// Reports the CLR type of a non-null JValue, such as System.Int64, and otherwise the token's
    /// JTokenType, such as Object or Null.
    /// </summary>
    private static string GetActualType(JToken actual)
    {
        return actual is JValue jval && jval.Value != null ? jval.Value.GetType().ToString() : actual.Type.ToString();
    }
}
