using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class JsonHelper
    {
        /// <summary>
        /// Returns true when both tokens have the same shape: type, path, and child count and
        /// order. Primitive values are not compared, and paths must match, so tokens at different
        /// positions never match.
        /// </summary>
        public static bool JsonStructureDiff(JToken jsonNode, JToken other)
        {
            if (jsonNode.Type != other.Type)
            {
                return false;
            }
            if(!jsonNode.Path.Equals(other.Path))
            {
                return false;
            }
            if (jsonNode.Type == JTokenType.Object)
            {
                // Properties are compared pairwise in order, so the same names in a different
                // order do not match.
                var properties = jsonNode.Children<JProperty>().ToArray();
                var properties2 = other.Children<JProperty>().ToArray();
                if (properties2.Length != properties.Length)
                {
                    return false;
                }
                for (var i = 0; i < properties.Length; i++)
                {
                    if (!JsonStructureDiff(properties[i], properties2[i]))
                    {
                        return false;
                    }
                }
            }
            else if (jsonNode.Type == JTokenType.Array)
            {
                var arr = jsonNode.Children().ToArray();
                var arr2 = other.Children().ToArray();
                if (arr2.Length != arr.Length)
                {
                    return false;
                }
                for (var i = 0; i < arr.Length; i++)
                {
                    if (!JsonStructureDiff(arr[i], arr2[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
