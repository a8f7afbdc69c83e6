// Stands in for the BlushingPenguin.JsonPath package: SelectToken/SelectTokens over System.Text.Json nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace BlushingPenguin.JsonPath
{
    /// <summary>
    /// JSONPath queries on a JsonNode: $ / @, .name, ['name'], [index] (negative counts from the
    /// end), [start:end], unions [a,b], wildcards (.* and [*]), recursive descent (..) and filters
    /// [?(@.a == 'x' &amp;&amp; @.b &gt; 1)]. A path may also start with a bare name ("a.b").
    /// A property holding JSON null is yielded as null.
    /// </summary>
    public static class JsonPathExtensions
    {
        public static IEnumerable<JsonNode> SelectTokens(this JsonNode node, string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            IEnumerable<JsonNode> current = new[] { node };
            foreach (var segment in JsonPathParser.Parse(path))
                current = segment.Apply(current, node).ToList();
            return current;
        }

        /// <summary>
        /// The single match, or null when nothing matches; more than one match throws.
        /// </summary>
        public static JsonNode SelectToken(this JsonNode node, string path)
        {
            var matches = node.SelectTokens(path).Take(2).ToList();
            if (matches.Count > 1)
                throw new InvalidOperationException("Path returned multiple tokens.");
            return matches.FirstOrDefault();
        }

        /// <summary>
        /// As SelectToken; with errorWhenNoMatch, a path that matches nothing throws.
        /// </summary>
        public static JsonNode SelectToken(this JsonNode node, string path, bool errorWhenNoMatch)
        {
            var match = node.SelectToken(path);
            if (match == null && errorWhenNoMatch && !node.SelectTokens(path).Any())
                throw new InvalidOperationException($"Path '{path}' does not match any token.");
            return match;
        }
    }
}
