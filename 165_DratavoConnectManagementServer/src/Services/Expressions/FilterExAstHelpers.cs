/*
 * Walks and evaluates a filter-expression tree. DescendantsAndSelf gives a lazy depth-first,
 * pre-order walk that uses an explicit stack. The enumerator is itself a visitor: Accept reports a
 * node's children through two scratch fields, and MoveNext then pushes them. EvaluateAsync runs
 * FilterExEvaluator over the tree. It resolves identifiers through an async callback that yields
 * strings, and combines results as Value structs. Value is a tagged union: a failure becomes an
 * Undefined value that carries an explanation and passes through later operators instead of
 * throwing. A string operand is parsed to the other operand's type only when an operator needs it.
 */
using System.Collections;
using System.Globalization;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Expressions;

public static class FilterExAstHelpers {
   /// <summary>
   /// Each enumeration creates a fresh enumerator, so the sequence can be walked more than once.
   /// For And(a, Or(b, c)) it yields And, a, Or, b, c.
   /// </summary>
   public static IEnumerable<FilterExBase> DescendantsAndSelf(this FilterExBase node) => new FilterExEnumerable(node);

   /// <summary>
   /// Returns (true/false, null) on success or (null, message) on failure. When an identifier
   /// callback returned null and nothing else failed first, the Undefined carries no explanation,
   /// so the result is (null, null).
   /// </summary>
   public static async ValueTask<(bool? value, string? compilationError)> EvaluateAsync(
      this FilterExBase node,
      Func<string, ValueTask<string?>> identifierValues
   ) {
      var result = await node.Accept(new FilterExEvaluator(identifierValues));
      // Undefined is checked before Boolean because any failure anywhere in the tree surfaces here
      // as an Undefined root value.
      if (result.TryGetUndefinedExplanation(out var explanation)) {
         return (null, explanation);
      }

      if (result.TryGetBoolean(out var boolResult)) {
         return (boolResult, null);
      }

      // Reached for a tree whose root yields a non-boolean value. For example, a bare identifier
      // gives "Non boolean result type: String", because identifier text is never parsed at the
      // root, even when it reads "true".
      return (null, "Non boolean result type: " + result.Type);
   }

   /// <summary>
   /// Only holds the root; all traversal state lives in the enumerator it creates.
   /// </summary>
   private class FilterExEnumerable(FilterExBase root) : IEnumerable<FilterExBase> {
      private readonly FilterExBase root = root;

      public IEnumerator<FilterExBase> GetEnumerator() => new FilterExEnumerator(root);

      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
   }

   /// <summary>
   /// The visitor cases return true when the node has children. They leave those children in
   /// currentSubNode1/2, which are valid only between Accept and the pushes in MoveNext.
   /// </summary>
   private class FilterExEnumerator : IEnumerator<FilterExBase>, IFilterExVisitor<bool> {
      private readonly FilterExBase root;
      private FilterExBase? currentSubNode1;
      private FilterExBase? currentSubNode2;

      /// <summary>
      /// Starting capacity of 8; the stack grows as needed for deeper or wider trees.
      /// </summary>
      private readonly Stack<FilterExBase> stack = new Stack<FilterExBase>(8);

      public FilterExEnumerator(FilterExBase root) {
         this.root = root;
         stack.Push(root);
      }

      /// <summary>
      /// Pops one node, makes it Current, and then asks it, through Accept, for its children.
      /// Returns false once the stack is empty.
      /// </summary>
      public bool MoveNext() {
         if (stack.Count < 1) {
            return false;
         }

         var node = stack.Pop();
         Current = node;

         if (node.Accept(this)) {
            // The second child is pushed before the first so that the first is popped next, which
            // keeps the walk left-to-right.
            if (currentSubNode2 is not null) {
               stack.Push(currentSubNode2);
            }

            if (currentSubNode1 is null) {
               // Raised when a node reports children but its first child is null, for example a
               // binary node whose Left is null.
               throw new Exception("Incorrect traverse state");
            }

            stack.Push(currentSubNode1);
         }

         return true;
      }

      /// <summary>
      /// Restores the stack to just the root. Current keeps the last yielded node until the next
      /// MoveNext.
      /// </summary>
      public void Reset() {
         stack.Clear();
         currentSubNode1 = null;
         currentSubNode2 = null;
         stack.Push(root);
      }

      /// <summary>
      /// Holds null until the first successful MoveNext.
      /// </summary>
      public FilterExBase Current { get; private set; } = null!;

      object IEnumerator.Current => Current;

      public void Dispose() {
      }

      /// <summary>
      /// Leaf cases clear both fields and return false, so MoveNext pushes nothing for them.
      /// </summary>
      public bool CaseIdentifier(FilterExIdentifier node) => ClearSubNodes();

      public bool CaseIntLiteral(FilterExIntLiteral node) => ClearSubNodes();

      public bool CaseFloatLiteral(FilterExFloatLiteral node) => ClearSubNodes();

      public bool CaseDateTimeLiteral(FilterExDateTimeLiteral node) => ClearSubNodes();

      public bool CaseStringLiteral(FilterExStringLiteral node) => ClearSubNodes();

      /// <summary>
      /// Between is walked through its Left and Right as two children, like any binary node.
      /// </summary>
      public bool CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolAnd(FilterExBoolAnd node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolOr(FilterExBoolOr node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolEq(FilterExBoolEq node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolNotEq(FilterExBoolNotEq node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolGt(FilterExBoolGt node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolGe(FilterExBoolGe node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolLt(FilterExBoolLt node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolLe(FilterExBoolLe node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolStartWith(FilterExBoolStartWith node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolEndsWith(FilterExBoolEndsWith node) => SetSubNodes(node.Left, node.Right);

      public bool CaseBoolContains(FilterExBoolContains node) => SetSubNodes(node.Left, node.Right);

      /// <summary>
      /// Only one child, so SetSubNodes clears currentSubNode2 and MoveNext pushes just Expr.
      /// </summary>
      public bool CaseBoolNot(FilterExBoolNot node) => SetSubNodes(node.Expr);

      private bool ClearSubNodes() {
         currentSubNode1 = null;
         currentSubNode2 = null;
         return false;
      }

      /// <summary>
      /// Takes zero to two children. With zero it behaves like ClearSubNodes. A third child throws,
      /// but only after the first two fields have already been set.
      /// </summary>
      private bool SetSubNodes(params FilterExBase[] subNodes) {
         if (subNodes.Length > 0) {
            currentSubNode1 = subNodes[0];
         }
         else {
            currentSubNode1 = null;
         }

         if (subNodes.Length > 1) {
            currentSubNode2 = subNodes[1];
         }
         else {
            currentSubNode2 = null;
         }

         if (subNodes.Length > 2) {
            throw new Exception("Incorrect enumeration state");
         }

         return subNodes.Length > 0;
      }
   }

#pragma warning disable IDE1006 // Naming Styles
   /// <summary>
   /// Undefined is 0, so default(Value) is an Undefined value with a null explanation. The enum is
   /// a byte because it is the tag stored at offset 0 of Value.
   /// </summary>
   private enum ValueType : byte {
      Undefined = 0,
      Int32 = 1,
      Double = 2,
      Boolean = 3,
      DateTime = 4,
      String = 5
   }

   /// <summary>
   /// Each case evaluates its operands in order, left then right. Every operand is always evaluated
   /// with no short-circuit, and the results are combined with Value's overloaded operators.
   /// </summary>
   private class FilterExEvaluator(Func<string, ValueTask<string?>> identifierValues) : IFilterExVisitor<ValueTask<Value>> {
      private readonly Func<string, ValueTask<string?>> identifierValues = identifierValues;

      public async ValueTask<Value> CaseIdentifier(FilterExIdentifier node) {
         // A null from the callback becomes Undefined with no explanation. Any other text is kept
         // as a String value, even when it looks numeric; it is converted later, inside
         // comparisons or logic operators.
         var stringValueOrUndefined = await identifierValues(node.Name);
         if (stringValueOrUndefined is null) {
            return Value.CreateUndefined(null);
         }
         return new Value(stringValueOrUndefined);
      }

      public ValueTask<Value> CaseIntLiteral(FilterExIntLiteral node) => ValueTask.FromResult(new Value(node.Value));

      public ValueTask<Value> CaseFloatLiteral(FilterExFloatLiteral node) => ValueTask.FromResult(new Value(node.Value));

      public ValueTask<Value> CaseDateTimeLiteral(FilterExDateTimeLiteral node) => ValueTask.FromResult(new Value(node.Value));

      public ValueTask<Value> CaseStringLiteral(FilterExStringLiteral node) => ValueTask.FromResult(new Value(node.Value));

      /// <summary>
      /// Inclusive range check: Before &lt;= Left and Left &lt;= After. For Left 5, Before 1, After
      /// 10 both sides are True, so the result is True. The operands are evaluated in the order
      /// Left, Before, After, and an Undefined from either comparison passes through the &amp;
      /// operator.
      /// </summary>
      public async ValueTask<Value> CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue {
         var simpleValue = await node.Left.Accept(this);
         var left = await node.Right.Before.Accept(this);
         var right = await node.Right.After.Accept(this);
         return left <= simpleValue & simpleValue <= right;
      }

      /// <summary>
      /// Both sides are awaited even when the left is false. Because &amp; returns an Undefined
      /// operand first, false AND Undefined gives Undefined, not False.
      /// </summary>
      public async ValueTask<Value> CaseBoolAnd(FilterExBoolAnd node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         return left & right;
      }

      /// <summary>
      /// Like AND, true OR Undefined gives Undefined, because both operands are evaluated and
      /// Undefined wins.
      /// </summary>
      public async ValueTask<Value> CaseBoolOr(FilterExBoolOr node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         return left | right;
      }

      public async ValueTask<Value> CaseBoolEq(FilterExBoolEq node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         // == is overloaded on Value to return a Value, so an Undefined or a parse failure reaches
         // the caller instead of a plain bool.
         return left == right;
      }

      public async ValueTask<Value> CaseBoolNotEq(FilterExBoolNotEq node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         return left != right;
      }

      public async ValueTask<Value> CaseBoolGt(FilterExBoolGt node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         return left > right;
      }

      public async ValueTask<Value> CaseBoolGe(FilterExBoolGe node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         return left >= right;
      }

      public async ValueTask<Value> CaseBoolLt(FilterExBoolLt node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         return left < right;
      }

      public async ValueTask<Value> CaseBoolLe(FilterExBoolLe node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         return left <= right;
      }

      public async ValueTask<Value> CaseBoolStartWith(FilterExBoolStartWith node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         // TryGetString is false for Undefined too, so an undefined operand produces this
         // operator's own error and drops its original explanation. A null string is treated as
         // empty, and an empty right side matches any left.
         if (left.TryGetString(out var leftString) && right.TryGetString(out var rightString)) {
            return (leftString ?? "").StartsWith(rightString ?? "", StringComparison.InvariantCultureIgnoreCase);
         }

         return Value.CreateUndefined("'Starts with' can be used only with strings");
      }

      public async ValueTask<Value> CaseBoolEndsWith(FilterExBoolEndsWith node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         if (left.TryGetString(out var leftString) && right.TryGetString(out var rightString)) {
            return (leftString ?? "").EndsWith(rightString ?? "", StringComparison.InvariantCultureIgnoreCase);
         }

         return Value.CreateUndefined("'Ends with' can be used only with strings");
      }

      public async ValueTask<Value> CaseBoolContains(FilterExBoolContains node) {
         var left = await node.Left.Accept(this);
         var right = await node.Right.Accept(this);
         // The check ignores case and uses the invariant culture, so "ABC" contains "b" is True.
         if (left.TryGetString(out var leftString) && right.TryGetString(out var rightString)) {
            return (leftString ?? "").Contains(rightString ?? "", StringComparison.InvariantCultureIgnoreCase);
         }
         return Value.CreateUndefined("'Contains' can be used only with strings");
      }

      public async ValueTask<Value> CaseBoolNot(FilterExBoolNot node) {
         var inner = await node.Expr.Accept(this);
         // Uses Value's ! operator, which also accepts the strings "true"/"false".
         return !inner;
      }
   }

   /// <summary>
   /// Type sits at offset 0, and the int, double, bool and DateTime fields all share offset 8, so
   /// only the one matching Type holds a meaningful value. The string reference has its own offset
   /// 16 so that it never overlaps them. For Undefined it holds the explanation.
   /// </summary>
   [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
   private readonly struct Value : IEquatable<Value>, IComparable<Value> {
      /// <summary>
      /// An absolute tolerance for double equality. For example, 0.1 + 0.2 == 0.3 gives True, and
      /// so does 1e-10 == 0.
      /// </summary>
      private const double DoubleEpsilon = 1e-9;

      [System.Runtime.InteropServices.FieldOffset(0)]
      public readonly ValueType Type;

      [System.Runtime.InteropServices.FieldOffset(8)]
      private readonly int _int32Value;

      [System.Runtime.InteropServices.FieldOffset(8)]
      private readonly double _doubleValue;

      [System.Runtime.InteropServices.FieldOffset(8)]
      private readonly bool _boolValue;

      [System.Runtime.InteropServices.FieldOffset(8)]
      private readonly DateTime _dateTimeValue;

      [System.Runtime.InteropServices.FieldOffset(16)]
      private readonly string? _stringValue;

      public static Value CreateUndefined(string? explanation) => new Value(ValueType.Undefined, explanation);

      /// <summary>
      /// The this() call zeroes every field first, so the overlapping value slots hold no leftover
      /// data for Undefined.
      /// </summary>
      private Value(ValueType type, string? stringValue)
         : this() {
         Type = type;
         _stringValue = stringValue;
      }

      // ReSharper disable once ConvertToPrimaryConstructor
      public Value(int data) {
         Type = ValueType.Int32;
         _int32Value = data;
      }

      // ReSharper disable once ConvertToPrimaryConstructor
      public Value(double data) {
         Type = ValueType.Double;
         _doubleValue = data;
      }

      // ReSharper disable once ConvertToPrimaryConstructor
      public Value(bool data) {
         Type = ValueType.Boolean;
         _boolValue = data;
      }

      // ReSharper disable once ConvertToPrimaryConstructor
      public Value(DateTime data) {
         Type = ValueType.DateTime;
         _dateTimeValue = data;
      }

      // ReSharper disable once ConvertToPrimaryConstructor
      public Value(string? data) {
         Type = ValueType.String;
         _stringValue = data;
      }

      /// <summary>
      /// The TryGet methods never convert. They succeed only when Type matches exactly and
      /// otherwise return the type's default.
      /// </summary>
      public bool TryGetInt32(out int result) {
         if (Type == ValueType.Int32) {
            result = _int32Value;
            return true;
         }
         result = 0;
         return false;
      }

      public bool TryGetDouble(out double result) {
         if (Type == ValueType.Double) {
            result = _doubleValue;
            return true;
         }
         result = 0;
         return false;
      }

      public bool TryGetBoolean(out bool result) {
         if (Type == ValueType.Boolean) {
            result = _boolValue;
            return true;
         }
         result = false;
         return false;
      }

      public bool TryGetDateTime(out DateTime result) {
         if (Type == ValueType.DateTime) {
            result = _dateTimeValue;
            return true;
         }
         result = default;
         return false;
      }

      /// <summary>
      /// For Undefined it outputs the explanation but still returns false, so callers treat
      /// Undefined as not a string.
      /// </summary>
      public bool TryGetString(out string? result) {
         if (Type == ValueType.String || Type == ValueType.Undefined) {
            result = _stringValue;
            return Type == ValueType.String;
         }
         result = null;
         return false;
      }

      public bool TryGetUndefinedExplanation(out string? result) {
         if (Type == ValueType.Undefined) {
            result = _stringValue;
            return true;
         }
         result = null;
         return false;
      }

      /// <summary>
      /// Converts a string operand to the other operand's type. An Int32 target falls back to
      /// double, so "2.5" against an int becomes Double 2.5 rather than a failure. Boolean uses
      /// bool.TryParse, which takes "true"/"FALSE" in any case. On failure it returns false, and
      /// parsedValue is an Undefined value with the message.
      /// </summary>
      private static bool TryParseString(string s, ValueType targetType, out Value parsedValue) {
         var (result, valueOrError) = targetType switch {
            ValueType.Int32 =>
               int.TryParse(s, CultureInfo.InvariantCulture, out var parsedInt) ? (true, new Value(parsedInt)) :
               double.TryParse(s, CultureInfo.InvariantCulture, out var parsedDouble) ? (true, new Value(parsedDouble)) :
               (false, CreateUndefined($"String value '{s}' cannot be parsed as a compatible target type ({targetType}) using InvariantCulture.")),
            ValueType.Double =>
               double.TryParse(s, CultureInfo.InvariantCulture, out var parsedDouble) ? (true, new Value(parsedDouble)) :
               (false, CreateUndefined($"String value '{s}' cannot be parsed as a compatible target type ({targetType}) using InvariantCulture.")),
            ValueType.DateTime =>
               DateTime.TryParse(s, CultureInfo.InvariantCulture, out var parsedDateTime) ? (true, new Value(parsedDateTime)) :
               (false, CreateUndefined($"String value '{s}' cannot be parsed as a compatible target type ({targetType}) using InvariantCulture.")),
            ValueType.Boolean =>
               bool.TryParse(s, out var parsedBool) ? (true, new Value(parsedBool)) :
               (false, CreateUndefined($"String value '{s}' cannot be parsed as a compatible target type ({targetType}) using InvariantCulture.")),
            ValueType.String =>
               (true, new Value(s)),
            _ =>
               (false, CreateUndefined($"String comparison/parsing is not supported for target type {targetType}.")),
         };

         // parsedValue is always assigned, either the converted value or the Undefined that holds
         // the error.
         parsedValue = valueOrError;
         return result;
      }

      /// <summary>
      /// Only one side is parsed, and only when the two types differ. If both sides are strings,
      /// neither is parsed, and relational comparison then fails with an explanation.
      /// </summary>
      private bool TryDoCompareTo(Value other, out int result, out string? explanation) {
         // Undefined operands cannot be ordered; this check is made before any string parsing.
         if (Type == ValueType.Undefined || other.Type == ValueType.Undefined) {
            result = 0;
            explanation = "Cannot compare undefined operands";
            return false;
         }
         var left = this;
         var right = other;

         // Only the string side is converted, to the other side's type. For example, "42" against
         // Int32 7 becomes Int32 42, and the comparison returns 1.
         if (left.Type == ValueType.String && right.Type != ValueType.String) {
            if (!TryParseString(left._stringValue!, right.Type, out left)) {
               result = 0;
               left.TryGetUndefinedExplanation(out explanation);
               return false;
            }
         }
         else if (right.Type == ValueType.String && left.Type != ValueType.String) {
            if (!TryParseString(right._stringValue!, left.Type, out right)) {
               result = 0;
               right.TryGetUndefinedExplanation(out explanation);
               return false;
            }
         }

         if (left.Type == ValueType.Undefined || right.Type == ValueType.Undefined) {
            result = 0;
            explanation = "Cannot compare undefined operands";
            return false;
         }

         var leftType = left.Type;
         var rightType = right.Type;

         // Reached when both operands are strings, since neither was parsed. Relational order of
         // text is refused even though == compares text.
         if (leftType == ValueType.String || rightType == ValueType.String) {
            result = 0;
            explanation = "Relational comparison (CompareTo) is not supported for String values.";
            return false;
         }

         // Mixed int and double are compared as doubles, so 3 < 3.5 works. The epsilon is not
         // applied here, only in equality.
         if (leftType == ValueType.Int32 && rightType == ValueType.Double) {
            double leftDouble = left._int32Value;
            result = leftDouble.CompareTo(right._doubleValue);
            explanation = null;
            return true;
         }
         if (leftType == ValueType.Double && rightType == ValueType.Int32) {
            result = left._doubleValue.CompareTo(right._int32Value);
            explanation = null;
            return true;
         }
         // For example Boolean against DateTime, or a parsed Double against DateTime, is an error
         // rather than false.
         if (leftType != rightType) {
            result = 0;
            explanation = "Cannot compare values of incompatible types: " + leftType + " and " + rightType + ".";
            return false;
         }

         // Boolean orders false before true; DateTime compares ticks through DateTime.CompareTo.
         result = leftType switch {
            ValueType.Int32 => left._int32Value.CompareTo(right._int32Value),
            ValueType.Double => left._doubleValue.CompareTo(right._doubleValue),
            ValueType.Boolean => left._boolValue.CompareTo(right._boolValue),
            ValueType.DateTime => left._dateTimeValue.CompareTo(right._dateTimeValue),
            _ => throw new InvalidOperationException("Invalid type for comparison after promotion/parsing."),
         };
         explanation = null;
         return true;
      }

      /// <summary>
      /// The left Undefined is checked first, so when both sides are Undefined the left explanation
      /// is the one returned.
      /// </summary>
      public static Value operator ==(Value left, Value right) {
         if (left.Type == ValueType.Undefined) {
            return left;
         }
         if (right.Type == ValueType.Undefined) {
            return right;
         }

         // A string that cannot be parsed yields Undefined, not False. For example, "abc" == 5
         // fails with the parse message.
         if (left.Type == ValueType.String && right.Type != ValueType.String) {
            if (!TryParseString(left._stringValue!, right.Type, out left)) {
               return left;
            }
         }
         else if (right.Type == ValueType.String && left.Type != ValueType.String) {
            if (!TryParseString(right._stringValue!, left.Type, out right)) {
               return right;
            }
         }

         var leftType = left.Type;
         var rightType = right.Type;

         if (leftType == ValueType.Int32 && rightType == ValueType.Double) {
            // Mixed int/double equality uses the epsilon, so 3 == 3.0000000001 is True.
            return new Value(Math.Abs(left._int32Value - right._doubleValue) < DoubleEpsilon);
         }
         if (leftType == ValueType.Double && rightType == ValueType.Int32) {
            return new Value(Math.Abs(left._doubleValue - right._int32Value) < DoubleEpsilon);
         }
         // Unlike the relational operators, mismatched types give False rather than an error. For
         // example, True == 5 is False.
         if (leftType != rightType) {
            return new Value(false);
         }

         bool result = leftType switch {
            ValueType.Int32 => left._int32Value == right._int32Value,
            ValueType.Double => Math.Abs(left._doubleValue - right._doubleValue) < DoubleEpsilon,
            ValueType.Boolean => left._boolValue == right._boolValue,
            ValueType.DateTime => left._dateTimeValue == right._dateTimeValue,
            ValueType.String => string.Equals(left._stringValue, right._stringValue, StringComparison.InvariantCultureIgnoreCase),
            _ => throw new InvalidOperationException("Invalid type for comparison."),
         };

         return new Value(result);
      }

      /// <summary>
      /// Negates the result of ==, so != keeps its parsing and tolerance rules, and Undefined
      /// passes through unchanged.
      /// </summary>
      public static Value operator !=(Value left, Value right) {
         var result = left == right;
         if (result.Type == ValueType.Undefined) {
            return result;
         }

         if (result.TryGetBoolean(out var boolResult)) {
            return !boolResult;
         }

         return CreateUndefined("Bool result was expected");
      }

      /// <summary>
      /// The relational operators share one pattern: an Undefined operand is returned as is,
      /// keeping its explanation. Any other failure from TryDoCompareTo becomes a new Undefined
      /// carrying that method's explanation.
      /// </summary>
      public static Value operator >(Value left, Value right) {
         if (left.Type == ValueType.Undefined) {
            return left;
         }
         if (right.Type == ValueType.Undefined) {
            return right;
         }

         if (!left.TryDoCompareTo(right, out var result, out var error)) {
            return CreateUndefined(error);
         }

         // Only the sign of the comparison result is used, so result 1 against 0 gives True.
         return new Value(result > 0);
      }

      public static Value operator <(Value left, Value right) {
         if (left.Type == ValueType.Undefined) {
            return left;
         }
         if (right.Type == ValueType.Undefined) {
            return right;
         }

         if (!left.TryDoCompareTo(right, out var result, out var error)) {
            return CreateUndefined(error);
         }

         return new Value(result < 0);
      }

      public static Value operator >=(Value left, Value right) {
         if (left.Type == ValueType.Undefined) {
            return left;
         }
         if (right.Type == ValueType.Undefined) {
            return right;
         }

         if (!left.TryDoCompareTo(right, out var result, out var error)) {
            return CreateUndefined(error);
         }

         return new Value(result >= 0);
      }

      public static Value operator <=(Value left, Value right) {
         if (left.Type == ValueType.Undefined) {
            return left;
         }
         if (right.Type == ValueType.Undefined) {
            return right;
         }

         if (!left.TryDoCompareTo(right, out var result, out var error)) {
            return CreateUndefined(error);
         }

         // Used twice by Between, so both bounds are inclusive.
         return new Value(result <= 0);
      }

      /// <summary>
      /// String operands are parsed as Boolean first, so "true" &amp; True gives True, while "yes"
      /// gives Undefined with the parse message. A null string is parsed as empty and therefore
      /// fails.
      /// </summary>
      public static Value operator &(Value left, Value right) {
         if (left.Type == ValueType.Undefined) {
            return left;
         }
         if (right.Type == ValueType.Undefined) {
            return right;
         }

         if (left.TryGetString(out var leftString)) {
            if (!TryParseString(leftString ?? string.Empty, ValueType.Boolean, out left)) {
               return left;
            }
         }

         if (right.TryGetString(out var rightString)) {
            if (!TryParseString(rightString ?? string.Empty, ValueType.Boolean, out right)) {
               return right;
            }
         }

         if (!left.TryGetBoolean(out var leftBool) || !right.TryGetBoolean(out var rightBool)) {
            // The message shows operands through ToString. For example, Int32 5 with True reads
            // "Cannot apply logical AND to non boolean operands: 5; True."
            return CreateUndefined($"Cannot apply logical AND to non boolean operands: {left}; {right}.");
         }

         // The bool result becomes a Value through the implicit conversion at the end of the
         // struct.
         return leftBool & rightBool;
      }

      /// <summary>
      /// Same coercion and Undefined rules as &amp;, with logical OR.
      /// </summary>
      public static Value operator |(Value left, Value right) {
         if (left.Type == ValueType.Undefined) {
            return left;
         }
         if (right.Type == ValueType.Undefined) {
            return right;
         }

         if (left.TryGetString(out var leftString)) {
            if (!TryParseString(leftString ?? string.Empty, ValueType.Boolean, out left)) {
               return left;
            }
         }

         if (right.TryGetString(out var rightString)) {
            if (!TryParseString(rightString ?? string.Empty, ValueType.Boolean, out right)) {
               return right;
            }
         }

         if (!left.TryGetBoolean(out var leftBool) || !right.TryGetBoolean(out var rightBool)) {
            return CreateUndefined($"Cannot apply logical OR to non boolean operands: {left}; {right}.");
         }

         return leftBool | rightBool;
      }

      /// <summary>
      /// Accepts a Boolean or a string that parses as one. Numbers and dates give Undefined.
      /// </summary>
      public static Value operator !(Value inner) {
         if (inner.Type == ValueType.Undefined) {
            return inner;
         }

         if (inner.TryGetString(out var innerString)) {
            if (!TryParseString(innerString ?? string.Empty, ValueType.Boolean, out inner)) {
               return inner;
            }
         }

         if (inner.TryGetBoolean(out var result)) {
            return new Value(!result);
         }

         return CreateUndefined($"NOT operator can be applied only to boolean argument");
      }

      /// <summary>
      /// Throws an ArgumentException whenever TryDoCompareTo fails, so sorting a list that holds
      /// strings or mixed incompatible types throws instead of ordering.
      /// </summary>
      public int CompareTo(Value other) {
         if (!TryDoCompareTo(other, out var result, out var explanation)) {
            throw new ArgumentException(explanation ?? "Cannot compare");
         }
         return result;
      }

      /// <summary>
      /// Stricter than ==: it does no string parsing and no int/double mixing. Undefined is never
      /// equal to anything, not even to itself, so "5".Equals(5) is false.
      /// </summary>
      public bool Equals(Value other)
      {
         if (Type == ValueType.Undefined || other.Type == ValueType.Undefined) {
            return false;
         }

         if (Type != other.Type) {
            return false;
         }

         return Type switch {
            ValueType.Int32 => _int32Value.Equals(other._int32Value),
            ValueType.Double => Math.Abs(_doubleValue - other._doubleValue) < DoubleEpsilon,
            ValueType.Boolean => _boolValue.Equals(other._boolValue),
            ValueType.DateTime => _dateTimeValue.Equals(other._dateTimeValue),
            ValueType.String => string.Equals(_stringValue, other._stringValue, StringComparison.InvariantCultureIgnoreCase),
            _ => true,
         };
      }

      public override bool Equals(object? obj) => obj is Value other && Equals(other);

      /// <summary>
      /// Hashes only the field selected by Type; for Undefined that is the explanation string.
      /// </summary>
      public override int GetHashCode() =>
         Type switch {
            ValueType.Undefined => _stringValue?.GetHashCode() ?? 0,
            ValueType.Int32 => _int32Value.GetHashCode(),
            ValueType.Double => _doubleValue.GetHashCode(),
            ValueType.Boolean => _boolValue.GetHashCode(),
            ValueType.DateTime => _dateTimeValue.GetHashCode(),
            ValueType.String => _stringValue?.GetHashCode() ?? 0,
            _ => throw new ArgumentOutOfRangeException("Unknown type: " + Type),
         };

      /// <summary>
      /// The "R" format round-trips doubles; the text is used in the error messages of &amp; and |.
      /// </summary>
      public override string ToString() =>
         Type switch {
            ValueType.Undefined => "Undefined: " + _stringValue,
            ValueType.Int32 => _int32Value.ToString(CultureInfo.InvariantCulture),
            ValueType.Double => _doubleValue.ToString("R", CultureInfo.InvariantCulture),
            ValueType.Boolean => _boolValue.ToString(),
            ValueType.DateTime => _dateTimeValue.ToString(CultureInfo.InvariantCulture),
            ValueType.String => _stringValue ?? string.Empty,
            _ => throw new ArgumentOutOfRangeException("Unknown type: " + Type),
         };

      /// <summary>
      /// These conversions let operators and evaluator cases return a raw bool, int or string
      /// directly as a Value.
      /// </summary>
      public static implicit operator Value(int data) => new Value(data);

      public static implicit operator Value(double data) => new Value(data);

      public static implicit operator Value(bool data) => new Value(data);

      public static implicit operator Value(DateTime data) => new Value(data);

      public static implicit operator Value(string data) => new Value(data);
   }
#pragma warning restore IDE1006 // Naming Styles
}
