/*
 * Converts a JToken to T; any object that is not a JToken gives null.
 */
using Newtonsoft.Json.Linq;

namespace Dratavo.XTSocket.Ipc.utils
{
    public static class Utils
    {
        public static T? JTokenTo<T>(object obj) where T : class
        {
            return obj is not JToken jToken ? null : jToken.ToObject<T>();
        }
    }
}
