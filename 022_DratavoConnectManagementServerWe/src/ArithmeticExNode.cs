namespace Dratavo.Connect.ManagementServer.WebEntities;

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

/// <summary>
/// Root of the arithmetic expression tree of a stored property. Both serializers pick the concrete
/// node from the "type" discriminator, which is the class name.
/// </summary>
[KnownType(typeof(ArithmeticExNumber))]
[KnownType(typeof(ArithmeticExIdentifier))]
[KnownType(typeof(ArithmeticExBinaryOp))]
[KnownType(typeof(ArithmeticExParentheses))]
[KnownType(typeof(ArithmeticExFunctionCall))]
[Newtonsoft.Json.JsonConverter(typeof(NJsonSchema.NewtonsoftJson.Converters.JsonInheritanceConverter), "type")]
[JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
[JsonDerivedType(typeof(ArithmeticExNumber), nameof(ArithmeticExNumber))]
[JsonDerivedType(typeof(ArithmeticExIdentifier), nameof(ArithmeticExIdentifier))]
[JsonDerivedType(typeof(ArithmeticExBinaryOp), nameof(ArithmeticExBinaryOp))]
[JsonDerivedType(typeof(ArithmeticExParentheses), nameof(ArithmeticExParentheses))]
[JsonDerivedType(typeof(ArithmeticExFunctionCall), nameof(ArithmeticExFunctionCall))]
public abstract class ArithmeticExNode
{
    /// <summary>
    /// Dispatches to the visitor method of the concrete node.
    /// </summary>
    public abstract T Accept<T>(IArithmeticExNodeVisitor<T> visitor);
}

/// <summary>
/// A numeric constant.
/// </summary>
public class ArithmeticExNumber : ArithmeticExNode
{
    [Newtonsoft.Json.JsonProperty("value")]
    [JsonPropertyName("value")]
    public decimal Value { get; set; }

    /// <inheritdoc />
    public override T Accept<T>(IArithmeticExNodeVisitor<T> visitor) => visitor.VisitNumber(this);
}

/// <summary>
/// A name whose value is looked up at evaluation time (a device property macro).
/// </summary>
public class ArithmeticExIdentifier : ArithmeticExNode
{
    [Newtonsoft.Json.JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <inheritdoc />
    public override T Accept<T>(IArithmeticExNodeVisitor<T> visitor) => visitor.VisitIdentifier(this);
}

/// <summary>
/// Left operand, operator, right operand.
/// </summary>
public class ArithmeticExBinaryOp : ArithmeticExNode
{
    [Newtonsoft.Json.JsonProperty("operator")]
    [JsonPropertyName("operator")]
    public ArithmeticExBinaryOperator Operator { get; set; }

    [Newtonsoft.Json.JsonProperty("left")]
    [JsonPropertyName("left")]
    public ArithmeticExNode Left { get; set; }

    [Newtonsoft.Json.JsonProperty("right")]
    [JsonPropertyName("right")]
    public ArithmeticExNode Right { get; set; }

    /// <inheritdoc />
    public override T Accept<T>(IArithmeticExNodeVisitor<T> visitor) => visitor.VisitBinaryOp(this);
}

/// <summary>
/// A parenthesised sub-expression.
/// </summary>
public class ArithmeticExParentheses : ArithmeticExNode
{
    [Newtonsoft.Json.JsonProperty("expression")]
    [JsonPropertyName("expression")]
    public ArithmeticExNode Expression { get; set; }

    /// <inheritdoc />
    public override T Accept<T>(IArithmeticExNodeVisitor<T> visitor) => visitor.VisitParentheses(this);
}

/// <summary>
/// A call of a named function (MAX, MIN) with its arguments.
/// </summary>
public class ArithmeticExFunctionCall : ArithmeticExNode
{
    [Newtonsoft.Json.JsonProperty("functionName")]
    [JsonPropertyName("functionName")]
    public string FunctionName { get; set; }

    [Newtonsoft.Json.JsonProperty("arguments")]
    [JsonPropertyName("arguments")]
    public List<ArithmeticExNode> Arguments { get; set; }

    /// <inheritdoc />
    public override T Accept<T>(IArithmeticExNodeVisitor<T> visitor) => visitor.VisitFunctionCall(this);
}
