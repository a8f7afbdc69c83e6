/*
 * Extension that tells whether a JSON token matches a ReturnType.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Transform.Enums;

internal static class ReturnTypeMethods
{
    public static bool Is(this JToken data, ReturnType type)
    {
        if (data == null)
            return false;
        // For a scalar, the CLR type of the stored value decides the result. Newtonsoft keeps
        // parsed integers as long, so a 5 parsed from text matches LONG but not INTEGER.
        if (data is JValue val)
        {
            switch (type)
            {
                case ReturnType.BOOLEAN:
                    return val.Value is bool;
                case ReturnType.INTEGER:
                    return val.Value is int;
                case ReturnType.DOUBLE:
                    return val.Value is double;
                case ReturnType.LONG:
                    return val.Value is long;
                case ReturnType.STRING:
                    return val.Value is string;
            }
        }
        // Reached by non-scalars and by scalars checked against ANY, ARRAY or OBJECT. ANY matches
        // every non-null token, while a scalar checked against ARRAY or OBJECT ends at false.
        if (type == ReturnType.ANY)
        {
            return true;
        }
        if (type == ReturnType.ARRAY)
        {
            return data is JArray;
        }
        if (type == ReturnType.OBJECT)
        {
            return data is JObject;
        }

        return false;
    }
}
