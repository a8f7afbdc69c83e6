/*
 * Defines the node types of a filter expression tree that is read from JSON and processed by
 * visitors. Value nodes (identifier, int, float, date-time and string literals) and boolean nodes
 * derive from FilterExBase. The boolean shapes hold left and right operands typed as values,
 * identifiers, string literals, range literals or nested boolean nodes. Newtonsoft picks the
 * concrete class from a "type" property among the registered known types, while System.Text.Json
 * uses custom converters. Each value class routes a visit to its matching Case method, and a node
 * that does not override Accept throws NotSupportedException.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using NJsonSchema.NewtonsoftJson.Converters;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// The KnownType list registers the subclasses the Newtonsoft inheritance converter can choose
    /// from using the "type" discriminator. The unqualified JsonConverter attribute is
    /// System.Text.Json's, because only that namespace is imported, while Newtonsoft's attribute is
    /// written out in full.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "type")]
    [KnownType(typeof(FilterExIdentifier))]
    [KnownType(typeof(FilterExIntLiteral))]
    [KnownType(typeof(FilterExFloatLiteral))]
    [KnownType(typeof(FilterExDateTimeLiteral))]
    [KnownType(typeof(FilterExStringLiteral))]
    [KnownType(typeof(FilterExDatetimeRangeLiteral))]
    [KnownType(typeof(FilterExBoolBetweenDatetime))]
    [KnownType(typeof(FilterExBoolAnd))]
    [KnownType(typeof(FilterExBoolOr))]
    [KnownType(typeof(FilterExBoolEq))]
    [KnownType(typeof(FilterExBoolNotEq))]
    [KnownType(typeof(FilterExBoolGt))]
    [KnownType(typeof(FilterExBoolGe))]
    [KnownType(typeof(FilterExBoolLt))]
    [KnownType(typeof(FilterExBoolLe))]
    [KnownType(typeof(FilterExBoolStartWith))]
    [KnownType(typeof(FilterExBoolEndsWith))]
    [KnownType(typeof(FilterExBoolContains))]
    [KnownType(typeof(FilterExBoolNot))]
    [JsonConverter(typeof(Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters.FilterExBaseConverter))]
    public class FilterExBase
    {
        /// <summary>
        /// The visitor is a struct passed by ref, so calls go through it without boxing, and any
        /// state it changes during the visit is seen by the caller; the visitor's result is
        /// returned.
        /// </summary>
        public virtual TRes Accept<TRes, TVisitor>(ref TVisitor visitor) where TVisitor : struct, IFilterExVisitor<TRes>
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Interface visitor that returns a result; this base version throws, so only overriding
        /// node types can be visited.
        /// </summary>
        public virtual TRes Accept<TRes>(IFilterExVisitor<TRes> visitor)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Struct-by-ref variant for visitors that return nothing, with the same no-boxing and
        /// shared-state behaviour as the generic one above.
        /// </summary>
        public virtual void Accept<TVisitor>(ref TVisitor visitor) where TVisitor : struct, IFilterExVisitor
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Interface variant for void visitors; like the other three, the base version throws.
        /// </summary>
        public virtual void Accept(IFilterExVisitor visitor)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Common base for operand nodes; adds no members and declares its own System.Text.Json
    /// converter.
    /// </summary>
    [JsonConverter(typeof(Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters.FilterExValueConverter))]
    public class FilterExValue : FilterExBase
    {
        public FilterExValue()
        {
        }
    }

    /// <summary>
    /// Common base for nodes that yield a boolean; only a type marker with its own System.Text.Json
    /// converter.
    /// </summary>
    [JsonConverter(typeof(Dratavo.Connect.ManagementServer.WebEntities.Certificates.Converters.FilterExBoolBaseConverter))]
    public class FilterExBoolBase : FilterExBase
    {
        public FilterExBoolBase()
        {
        }
    }

    /// <summary>
    /// Both operands are boolean nodes, so instances nest into trees of any depth.
    /// </summary>
    public class FilterExBoolReqLeftRight : FilterExBoolBase
    {
        [Newtonsoft.Json.JsonProperty("left")]
        [JsonPropertyName("left")]
        public FilterExBoolBase Left { get; set; }

        [Newtonsoft.Json.JsonProperty("right")]
        [JsonPropertyName("right")]
        public FilterExBoolBase Right { get; set; }
    }

    /// <summary>
    /// Compares an identifier with a range literal parameterized by T; the constraint limits T to
    /// FilterExValue subclasses such as FilterExDateTimeLiteral.
    /// </summary>
    public class FilterExBoolRangeLeftRight<T> : FilterExBoolBase
        where T : FilterExValue
    {
        public FilterExBoolRangeLeftRight() : base()
        {
        }

        [Newtonsoft.Json.JsonProperty("left")]
        [JsonPropertyName("left")]
        public FilterExIdentifier Left { get; set; }

        [Newtonsoft.Json.JsonProperty("right")]
        [JsonPropertyName("right")]
        public FilterExRangeLiteral<T> Right { get; set; }
    }

    /// <summary>
    /// Both operands may be any FilterExValue, so an identifier can face a literal or another
    /// identifier.
    /// </summary>
    public class FilterExBoolLeftRight : FilterExBoolBase
    {
        [Newtonsoft.Json.JsonProperty("left")]
        [JsonPropertyName("left")]
        public FilterExValue Left { get; set; }

        [Newtonsoft.Json.JsonProperty("right")]
        [JsonPropertyName("right")]
        public FilterExValue Right { get; set; }
    }

    /// <summary>
    /// Narrows the operands to an identifier on the left and a string literal on the right.
    /// </summary>
    public class FilterExBoolStrLeftRight : FilterExBoolBase
    {
        [Newtonsoft.Json.JsonProperty("left")]
        [JsonPropertyName("left")]
        public FilterExIdentifier Left { get; set; }

        [Newtonsoft.Json.JsonProperty("right")]
        [JsonPropertyName("right")]
        public FilterExStringLiteral Right { get; set; }
    }

    /// <summary>
    /// Names a field to filter on through its Name string.
    /// </summary>
    public class FilterExIdentifier : FilterExValue
    {
        public FilterExIdentifier()
        {
        }

        [Newtonsoft.Json.JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// All four overrides pass this node to CaseIdentifier, so a visitor tells identifiers from
        /// literals by which method is called, with no type checks.
        /// </summary>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) => visitor.CaseIdentifier(this);
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) => visitor.CaseIdentifier(this);
        public override void Accept<TVisitor>(ref TVisitor visitor) => visitor.CaseIdentifier(this);
        public override void Accept(IFilterExVisitor visitor) => visitor.CaseIdentifier(this);
    }

    /// <summary>
    /// Integer literal: a node with Value 5 visited through Accept&lt;TRes&gt;(visitor) returns
    /// whatever visitor.CaseIntLiteral computes for that node.
    /// </summary>
    public class FilterExIntLiteral : FilterExValue
    {
        public FilterExIntLiteral()
        {
        }

        [Newtonsoft.Json.JsonProperty("value")]
        [JsonPropertyName("value")]
        public int Value { get; set; }

        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) => visitor.CaseIntLiteral(this);
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) => visitor.CaseIntLiteral(this);
        public override void Accept<TVisitor>(ref TVisitor visitor) => visitor.CaseIntLiteral(this);
        public override void Accept(IFilterExVisitor visitor) => visitor.CaseIntLiteral(this);
    }

    /// <summary>
    /// Literal held as a double and dispatched to CaseFloatLiteral.
    /// </summary>
    public class FilterExFloatLiteral : FilterExValue
    {
        public FilterExFloatLiteral()
        {
        }

        [Newtonsoft.Json.JsonProperty("value")]
        [JsonPropertyName("value")]
        public double Value { get; set; }

        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) => visitor.CaseFloatLiteral(this);
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) => visitor.CaseFloatLiteral(this);
        public override void Accept<TVisitor>(ref TVisitor visitor) => visitor.CaseFloatLiteral(this);
        public override void Accept(IFilterExVisitor visitor) => visitor.CaseFloatLiteral(this);
    }

    /// <summary>
    /// Literal stored as a DateTime with no offset, so its Kind depends on how the serializer reads
    /// it.
    /// </summary>
    public class FilterExDateTimeLiteral : FilterExValue
    {
        public FilterExDateTimeLiteral()
        {
        }

        [Newtonsoft.Json.JsonProperty("value")]
        [JsonPropertyName("value")]
        public DateTime Value { get; set; }

        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) => visitor.CaseDateTimeLiteral(this);
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) => visitor.CaseDateTimeLiteral(this);
        public override void Accept<TVisitor>(ref TVisitor visitor) => visitor.CaseDateTimeLiteral(this);
        public override void Accept(IFilterExVisitor visitor) => visitor.CaseDateTimeLiteral(this);
    }

    /// <summary>
    /// String literal; Value stays null if the JSON omits it, and the visitor receives the node as
    /// it is.
    /// </summary>
    public class FilterExStringLiteral : FilterExValue
    {
        public FilterExStringLiteral()
        {
        }

        [Newtonsoft.Json.JsonProperty("value")]
        [JsonPropertyName("value")]
        public string Value { get; set; }

        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) => visitor.CaseStringLiteral(this);
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) => visitor.CaseStringLiteral(this);
        public override void Accept<TVisitor>(ref TVisitor visitor) => visitor.CaseStringLiteral(this);
        public override void Accept(IFilterExVisitor visitor) => visitor.CaseStringLiteral(this);
    }
}
