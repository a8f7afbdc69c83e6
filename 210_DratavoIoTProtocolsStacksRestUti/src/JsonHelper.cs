/*
 * Compares the shape of two Json.NET token trees rather than their values, returning true when
 * they match and false at the first difference. Tokens must agree in type and in path. Objects and
 * arrays must also have equal child counts, with children compared pairwise in order.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class JsonHelper
    {
        public static bool JsonStructureDiff(JToken jsonNode, JToken other)
        {

            // Only the token type is checked for leaves, so {"a":1} and {"a":2} match while
            // {"a":1} and {"a":"1"} do not.
            if (jsonNode.Type != other.Type)
            {
                return false;
            }

            // Path carries property names and indexes, so {"a":1} against {"b":1} fails here on
            // the properties' paths "a" and "b".
            if (!jsonNode.Path.Equals(other.Path))
            {
                return false;
            }
            if (jsonNode.Type == JTokenType.Object)
            {
                var props = jsonNode.Children<JProperty>().ToArray();
                var otherProps = other.Children<JProperty>().ToArray();
                if (otherProps.Length != props.Length)
                {
                    return false;
                }
                // Properties are paired by position, so the same keys in a different order fail on
                // path.
                for (int i = 0; i < props.Length; i++)
                {
                    if (!JsonStructureDiff(props[i], otherProps[i]))
                    {
                        return false;
                    }
                }
            }
            else if (jsonNode.Type == JTokenType.Array)
            {
                var items = jsonNode.Children().ToArray();
                var otherItems = other.Children().ToArray();
                if (otherItems.Length != items.Length)
                {
                    return false;
                }
                for (var i = 0; i < items.Length; i++)
                {
                    if (!JsonStructureDiff(items[i], otherItems[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

    }

}
