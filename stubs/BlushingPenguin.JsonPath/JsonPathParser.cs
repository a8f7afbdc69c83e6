// Stands in for the BlushingPenguin.JsonPath package: the path parser and the steps it builds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BlushingPenguin.JsonPath
{
    /// <summary>
    /// This stub walks JsonNode trees, while the BlushingPenguin.JsonPath package selects
    /// JsonElement values from a JsonDocument.
    /// </summary>
    internal abstract class PathSegment
    {
        public abstract IEnumerable<JsonNode> Apply(IEnumerable<JsonNode> nodes, JsonNode root);

        protected static IEnumerable<JsonNode> Children(JsonNode node) => node switch
        {
            JsonObject o => o.Select(p => p.Value),
            JsonArray a => a,
            _ => Enumerable.Empty<JsonNode>()
        };
    }

    internal sealed class NameSegment(string[] names) : PathSegment
    {
        public override IEnumerable<JsonNode> Apply(IEnumerable<JsonNode> nodes, JsonNode root)
        {
            foreach (var node in nodes)
                if (node is JsonObject o)
                    foreach (var name in names)
                        if (o.TryGetPropertyValue(name, out var value))
                            yield return value;
        }
    }

    internal sealed class WildcardSegment : PathSegment
    {
        public override IEnumerable<JsonNode> Apply(IEnumerable<JsonNode> nodes, JsonNode root) => nodes.SelectMany(Children);
    }

    internal sealed class IndexSegment(int[] indexes) : PathSegment
    {
        public override IEnumerable<JsonNode> Apply(IEnumerable<JsonNode> nodes, JsonNode root)
        {
            foreach (var node in nodes)
                if (node is JsonArray a)
                    foreach (var index in indexes)
                    {
                        var i = index < 0 ? a.Count + index : index;
                        if (i >= 0 && i < a.Count)
                            yield return a[i];
                    }
        }
    }

    internal sealed class SliceSegment(int? start, int? end, int step) : PathSegment
    {
        public override IEnumerable<JsonNode> Apply(IEnumerable<JsonNode> nodes, JsonNode root)
        {
            foreach (var node in nodes)
            {
                if (node is not JsonArray a)
                    continue;
                int Norm(int v) => Math.Clamp(v < 0 ? a.Count + v : v, 0, a.Count);
                if (step > 0)
                {
                    for (var i = Norm(start ?? 0); i < Norm(end ?? a.Count); i += step)
                        yield return a[i];
                }
                else
                {
                    for (var i = Norm(start ?? a.Count) - (start.HasValue ? 0 : 1); i > (end.HasValue ? Norm(end.Value) : -1) && i >= 0; i += step)
                        if (i < a.Count)
                            yield return a[i];
                }
            }
        }
    }

    /// <summary>The node itself and all its descendants, for "..".</summary>
    internal sealed class DescendantsSegment : PathSegment
    {
        public override IEnumerable<JsonNode> Apply(IEnumerable<JsonNode> nodes, JsonNode root) => nodes.SelectMany(SelfAndDescendants);

        private static IEnumerable<JsonNode> SelfAndDescendants(JsonNode node)
        {
            yield return node;
            foreach (var child in Children(node))
            foreach (var d in SelfAndDescendants(child))
                yield return d;
        }
    }

    internal sealed class FilterSegment(FilterExpression filter) : PathSegment
    {
        public override IEnumerable<JsonNode> Apply(IEnumerable<JsonNode> nodes, JsonNode root) =>
            nodes.SelectMany(Children).Where(child => filter.IsMatch(child, root));
    }

    internal abstract class FilterExpression
    {
        public abstract bool IsMatch(JsonNode current, JsonNode root);
    }

    internal sealed class BooleanExpression(FilterExpression left, string op, FilterExpression right) : FilterExpression
    {
        public override bool IsMatch(JsonNode current, JsonNode root) =>
            op == "&&" ? left.IsMatch(current, root) && right.IsMatch(current, root) : left.IsMatch(current, root) || right.IsMatch(current, root);
    }

    internal sealed class NotExpression(FilterExpression inner) : FilterExpression
    {
        public override bool IsMatch(JsonNode current, JsonNode root) => !inner.IsMatch(current, root);
    }

    /// <summary>
    /// One operand: a path from @ or $, or a literal. Without an operator it tests that the path
    /// exists.
    /// </summary>
    internal sealed class Operand(bool fromRoot, List<PathSegment> path, object literal, bool isLiteral)
    {
        public bool IsLiteral => isLiteral;

        public List<object> Values(JsonNode current, JsonNode root)
        {
            if (isLiteral)
                return [literal];
            IEnumerable<JsonNode> nodes = new[] { fromRoot ? root : current };
            foreach (var segment in path)
                nodes = segment.Apply(nodes, root).ToList();
            return nodes.Select(ToValue).ToList();
        }

        public static object ToValue(JsonNode node)
        {
            if (node is not JsonValue v)
                return node;
            return v.GetValueKind() switch
            {
                JsonValueKind.String => v.GetValue<string>(),
                JsonValueKind.Number => double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => null
            };
        }
    }

    internal sealed class ComparisonExpression(Operand left, string op, Operand right) : FilterExpression
    {
        public override bool IsMatch(JsonNode current, JsonNode root)
        {
            var lefts = left.Values(current, root);
            if (op == null)
                return lefts.Count > 0 && (left.IsLiteral ? lefts[0] is true : true);
            var rights = right.Values(current, root);
            return lefts.Any(l => rights.Any(r => Compare(l, r)));
        }

        private bool Compare(object l, object r)
        {
            if (l is double ld && r is double rd)
                return op switch
                {
                    "==" => ld == rd, "!=" => ld != rd, "<" => ld < rd, "<=" => ld <= rd, ">" => ld > rd, ">=" => ld >= rd, _ => false
                };
            if (l is string ls && r is string rs)
            {
                var c = string.CompareOrdinal(ls, rs);
                return op switch
                {
                    "==" => c == 0, "!=" => c != 0, "<" => c < 0, "<=" => c <= 0, ">" => c > 0, ">=" => c >= 0, _ => false
                };
            }
            var equal = l is JsonNode || r is JsonNode ? JsonNode.DeepEquals(l as JsonNode, r as JsonNode) : Equals(l, r);
            return op switch { "==" => equal, "!=" => !equal, _ => false };
        }
    }

    /// <summary>
    /// Turns a path string into steps. Errors throw JsonException with the position.
    /// </summary>
    internal sealed class JsonPathParser
    {
        private readonly string text;
        private int pos;

        private JsonPathParser(string text) => this.text = text;

        public static List<PathSegment> Parse(string path)
        {
            var parser = new JsonPathParser(path.Trim());
            var segments = parser.ParsePath(allowBareStart: true, stopChars: null);
            if (parser.pos < parser.text.Length)
                throw parser.Error("Unexpected character '" + parser.text[parser.pos] + "'");
            return segments;
        }

        private JsonException Error(string message) => new($"{message} at position {pos} of JSON path '{text}'.");

        private bool AtEnd => pos >= text.Length;
        private char Current => text[pos];

        private List<PathSegment> ParsePath(bool allowBareStart, string stopChars)
        {
            var segments = new List<PathSegment>();
            if (!AtEnd && (Current == '$' || Current == '@'))
                pos++;
            else if (allowBareStart && !AtEnd && Current != '.' && Current != '[')
                segments.Add(new NameSegment([ReadName()]));

            while (!AtEnd && (stopChars == null || stopChars.IndexOf(Current) < 0))
            {
                if (char.IsWhiteSpace(Current) && stopChars != null)
                    break;
                if (Current == '.')
                {
                    pos++;
                    if (!AtEnd && Current == '.')
                    {
                        pos++;
                        segments.Add(new DescendantsSegment());
                        if (!AtEnd && Current == '[')
                            continue;
                    }
                    if (AtEnd)
                        throw Error("Name expected");
                    if (Current == '*')
                    {
                        pos++;
                        segments.Add(new WildcardSegment());
                    }
                    else
                    {
                        segments.Add(new NameSegment([ReadName()]));
                    }
                }
                else if (Current == '[')
                {
                    segments.Add(ParseBracket());
                }
                else
                {
                    throw Error("Unexpected character '" + Current + "'");
                }
            }
            return segments;
        }

        private string ReadName()
        {
            var start = pos;
            while (!AtEnd && Current != '.' && Current != '[' && Current != ']' && Current != ')' && !char.IsWhiteSpace(Current)
                   && "=!<>&|,".IndexOf(Current) < 0)
                pos++;
            if (start == pos)
                throw Error("Name expected");
            return text.Substring(start, pos - start);
        }

        private PathSegment ParseBracket()
        {
            pos++; // [
            SkipSpaces();
            PathSegment segment;
            if (AtEnd)
                throw Error("Unterminated [");
            if (Current == '*')
            {
                pos++;
                segment = new WildcardSegment();
            }
            else if (Current == '?')
            {
                pos++;
                SkipSpaces();
                Expect('(');
                var filter = ParseOr();
                SkipSpaces();
                Expect(')');
                segment = new FilterSegment(filter);
            }
            else if (Current == '\'' || Current == '"')
            {
                var names = new List<string> { ReadQuoted() };
                while (TrySkip(','))
                {
                    SkipSpaces();
                    names.Add(ReadQuoted());
                }
                segment = new NameSegment(names.ToArray());
            }
            else
            {
                var first = ReadOptionalInt();
                SkipSpaces();
                if (!AtEnd && Current == ':')
                {
                    pos++;
                    var end = ReadOptionalInt();
                    var step = 1;
                    SkipSpaces();
                    if (TrySkip(':'))
                        step = ReadOptionalInt() ?? 1;
                    if (step == 0)
                        throw Error("Slice step cannot be zero");
                    segment = new SliceSegment(first, end, step);
                }
                else
                {
                    if (first == null)
                        throw Error("Index expected");
                    var indexes = new List<int> { first.Value };
                    while (TrySkip(','))
                        indexes.Add(ReadOptionalInt() ?? throw Error("Index expected"));
                    segment = new IndexSegment(indexes.ToArray());
                }
            }
            SkipSpaces();
            Expect(']');
            return segment;
        }

        private FilterExpression ParseOr()
        {
            var left = ParseAnd();
            while (TrySkipText("||"))
                left = new BooleanExpression(left, "||", ParseAnd());
            return left;
        }

        private FilterExpression ParseAnd()
        {
            var left = ParseUnary();
            while (TrySkipText("&&"))
                left = new BooleanExpression(left, "&&", ParseUnary());
            return left;
        }

        private FilterExpression ParseUnary()
        {
            SkipSpaces();
            if (!AtEnd && Current == '!' && (pos + 1 >= text.Length || text[pos + 1] != '='))
            {
                pos++;
                return new NotExpression(ParseUnary());
            }
            if (!AtEnd && Current == '(')
            {
                pos++;
                var inner = ParseOr();
                SkipSpaces();
                Expect(')');
                return inner;
            }
            var left = ParseOperand();
            SkipSpaces();
            foreach (var op in new[] { "==", "!=", "<=", ">=", "<", ">" })
                if (TrySkipText(op))
                    return new ComparisonExpression(left, op, ParseOperand());
            return new ComparisonExpression(left, null, null);
        }

        private Operand ParseOperand()
        {
            SkipSpaces();
            if (AtEnd)
                throw Error("Operand expected");
            if (Current == '@' || Current == '$')
            {
                var fromRoot = Current == '$';
                var path = ParsePath(allowBareStart: false, stopChars: ")=!<>&|");
                return new Operand(fromRoot, path, null, false);
            }
            if (Current == '\'' || Current == '"')
                return new Operand(false, null, ReadQuoted(), true);
            foreach (var (word, value) in new (string, object)[] { ("true", true), ("false", false), ("null", null) })
                if (TrySkipText(word))
                    return new Operand(false, null, value, true);
            var start = pos;
            while (!AtEnd && (char.IsDigit(Current) || "+-.eE".IndexOf(Current) >= 0))
                pos++;
            if (double.TryParse(text.AsSpan(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return new Operand(false, null, number, true);
            throw Error("Operand expected");
        }

        private string ReadQuoted()
        {
            var quote = Current;
            pos++;
            var sb = new StringBuilder();
            while (!AtEnd && Current != quote)
            {
                if (Current == '\\' && pos + 1 < text.Length)
                    pos++;
                sb.Append(Current);
                pos++;
            }
            if (AtEnd)
                throw Error("Unterminated string");
            pos++;
            return sb.ToString();
        }

        private int? ReadOptionalInt()
        {
            SkipSpaces();
            var start = pos;
            if (!AtEnd && Current == '-')
                pos++;
            while (!AtEnd && char.IsDigit(Current))
                pos++;
            if (start == pos)
                return null;
            if (!int.TryParse(text.AsSpan(start, pos - start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value))
                throw Error("Integer expected");
            return value;
        }

        private void SkipSpaces()
        {
            while (!AtEnd && char.IsWhiteSpace(Current))
                pos++;
        }

        private bool TrySkip(char c)
        {
            SkipSpaces();
            if (AtEnd || Current != c)
                return false;
            pos++;
            return true;
        }

        private bool TrySkipText(string s)
        {
            SkipSpaces();
            if (string.CompareOrdinal(text, pos, s, 0, s.Length) != 0)
                return false;
            pos += s.Length;
            return true;
        }

        private void Expect(char c)
        {
            if (AtEnd || Current != c)
                throw Error($"'{c}' expected");
            pos++;
        }
    }
}
