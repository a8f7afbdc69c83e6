namespace Dratavo.Connect.ManagementServer.WebEntities {
    using System.Linq.Expressions;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Range value with two bounds of the same value type T, serialized as "before" and "after".
    /// Nothing here checks the order of the bounds or that either one is set.
    /// </summary>
    public class FilterExRangeLiteral<T> : FilterExValue where T : FilterExValue {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExRangeLiteral{T}"/> class.
        /// </summary>
        public FilterExRangeLiteral() { }

        /// <summary>
        /// Gets or sets the before.
        /// </summary>
        /// <value>
        /// The before.
        /// </value>
        [JsonProperty("before")]
        [JsonPropertyName("before")]
        public T Before { get; set; }

        /// <summary>
        /// Gets or sets the after.
        /// </summary>
        /// <value>
        /// The after.
        /// </value>
        [JsonProperty("after")]
        [JsonPropertyName("after")]
        public T After { get; set; }
    }

    /// <summary>
    /// Closed generic form of the range for date-time literals, so serializers and callers can name
    /// a non-generic type.
    /// </summary>
    public class FilterExDatetimeRangeLiteral : FilterExRangeLiteral<FilterExDateTimeLiteral> {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExDatetimeRangeLiteral" /> class.
        /// </summary>
        public FilterExDatetimeRangeLiteral() { }
    }

    /// <summary>
    /// Node that tests a value against two bounds of type T. Every Accept overload sends the node
    /// to CaseBetween&lt;T&gt;, so visitors receive the element type and not only the node.
    /// </summary>
    public class FilterExBoolBetween<T> : FilterExBoolRangeLeftRight<T> where T : FilterExValue {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolBetween{T}" /> class.
        /// </summary>
        public FilterExBoolBetween() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBetween<T>(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBetween<T>(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBetween<T>(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBetween<T>(this); }
    }

    /// <summary>
    /// Closed generic form of the between node for date-time bounds. It inherits dispatch to
    /// CaseBetween&lt;FilterExDateTimeLiteral&gt;.
    /// </summary>
    public class FilterExBoolBetweenDatetime : FilterExBoolBetween<FilterExDateTimeLiteral> {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolBetweenDatetime" /> class.
        /// </summary>
        public FilterExBoolBetweenDatetime() { }
    }

    /// <summary>
    /// Logical conjunction of two required boolean sub-expressions. Unlike the other nodes here, it
    /// declares no constructor, so it relies on the implicit parameterless one.
    /// </summary>
    public class FilterExBoolAnd : FilterExBoolReqLeftRight {
        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolAnd(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolAnd(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolAnd(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolAnd(this); }
    }

    /// <summary>
    /// Logical disjunction of two required boolean sub-expressions. It dispatches only to
    /// CaseBoolOr.
    /// </summary>
    public class FilterExBoolOr : FilterExBoolReqLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolOr" /> class.
        /// </summary>
        public FilterExBoolOr() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolOr(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolOr(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolOr(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolOr(this); }
    }

    /// <summary>
    /// Equality comparison between a left and a right operand. It dispatches to CaseBoolEq in every
    /// overload.
    /// </summary>
    public class FilterExBoolEq : FilterExBoolLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolEq" /> class.
        /// </summary>
        public FilterExBoolEq() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolEq(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolEq(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolEq(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolEq(this); }
    }

    /// <summary>
    /// Inequality comparison between a left and a right operand. It dispatches to CaseBoolNotEq in
    /// every overload.
    /// </summary>
    public class FilterExBoolNotEq : FilterExBoolLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolNotEq" /> class.
        /// </summary>
        public FilterExBoolNotEq() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolNotEq(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolNotEq(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolNotEq(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolNotEq(this); }
    }

    /// <summary>
    /// Strictly-greater comparison, left against right. It dispatches to CaseBoolGt. Operand order
    /// matters, because swapping left and right turns this into a less-than test.
    /// </summary>
    public class FilterExBoolGt : FilterExBoolLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolGt" /> class.
        /// </summary>
        public FilterExBoolGt() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolGt(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolGt(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolGt(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolGt(this); }
    }

    /// <summary>
    /// Greater-or-equal comparison, left against right. It dispatches to CaseBoolGe.
    /// </summary>
    public class FilterExBoolGe : FilterExBoolLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolGe" /> class.
        /// </summary>
        public FilterExBoolGe() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolGe(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolGe(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolGe(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolGe(this); }
    }

    /// <summary>
    /// Strictly-less comparison, left against right. It dispatches to CaseBoolLt.
    /// </summary>
    public class FilterExBoolLt : FilterExBoolLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolLt" /> class.
        /// </summary>
        public FilterExBoolLt() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolLt(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolLt(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolLt(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolLt(this); }
    }

    /// <summary>
    /// Less-or-equal comparison, left against right. It dispatches to CaseBoolLe.
    /// </summary>
    public class FilterExBoolLe : FilterExBoolLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolLe" /> class.
        /// </summary>
        public FilterExBoolLe() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolLe(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolLe(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolLe(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolLe(this); }
    }

    /// <summary>
    /// String prefix test on the left operand with the right operand. It derives from the string
    /// left-right base and dispatches to CaseBoolStartWith.
    /// </summary>
    public class FilterExBoolStartWith : FilterExBoolStrLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolStartWith" /> class.
        /// </summary>
        public FilterExBoolStartWith() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolStartWith(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolStartWith(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolStartWith(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolStartWith(this); }
    }

    /// <summary>
    /// String suffix test on the left operand with the right operand. It dispatches to
    /// CaseBoolEndsWith.
    /// </summary>
    public class FilterExBoolEndsWith : FilterExBoolStrLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolEndsWith" /> class.
        /// </summary>
        public FilterExBoolEndsWith() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolEndsWith(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolEndsWith(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolEndsWith(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolEndsWith(this); }
    }

    /// <summary>
    /// Substring test on the left operand with the right operand. It dispatches to
    /// CaseBoolContains.
    /// </summary>
    public class FilterExBoolContains : FilterExBoolStrLeftRight {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolContains" /> class.
        /// </summary>
        public FilterExBoolContains() { }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolContains(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolContains(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolContains(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolContains(this); }
    }

    /// <summary>
    /// Logical negation of one boolean sub-expression, serialized under "expr".
    /// </summary>
    public class FilterExBoolNot : FilterExBoolBase {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterExBoolNot" /> class.
        /// </summary>
        public FilterExBoolNot() { }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        [JsonProperty("expr")]
        [JsonPropertyName("expr")]
        public FilterExBoolBase Expr { get; set; }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor) { return visitor.CaseBoolNot(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node and return a result.
        /// </summary>
        /// <typeparam name="TRes">The type of the result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor) { return visitor.CaseBoolNot(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        public override void Accept<TVisitor>(ref TVisitor visitor) { visitor.CaseBoolNot(this); }

        /// <summary>
        /// Accepts the visitor method to evaluate the current expression node.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IFilterExVisitor visitor) { visitor.CaseBoolNot(this); }
    }
}
