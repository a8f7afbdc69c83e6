/*
 * Extension methods over an arithmetic expression tree: a pre-order walk of every node, async
 * evaluation to a nullable decimal, and a check that every function call names a known function
 * with the right number of arguments. The walk uses an enumerator that is also a visitor. Visiting
 * a node stores its children in fields, and MoveNext then pushes them onto an explicit stack in
 * reverse order, so the first child pops next. Evaluation uses a second visitor. It resolves
 * identifiers through an async callback from the caller and yields null when an operand is
 * missing, a divisor is zero, or a function call cannot be evaluated. Validate and the evaluator
 * share the function-name parsing and the argument-count table.
 */
using System.Collections;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Expressions;

public static class ArithmeticExNodeAstHelpers
{
    /// <summary>
    /// Each enumeration builds a fresh enumerator, so the sequence can be walked more than once.
    /// The order is pre-order, left to right: for (a+b)*c it yields Mul, Parentheses, Plus, a, b,
    /// c.
    /// </summary>
    public static IEnumerable<ArithmeticExNode> DescendantsAndSelf(this ArithmeticExNode node)
    {
        return new ArithmeticExNodeEnumerable(node);
    }

    /// <summary>
    /// Evaluation goes left to right and stops early. Once an operand is null its siblings further
    /// right are not visited, so the callback runs only for the identifiers actually reached.
    /// </summary>
    public static ValueTask<decimal?> Evaluate(this ArithmeticExNode node,
        Func<string,ValueTask<decimal?>> identifierValues)
    {
        return node.Accept<ValueTask<decimal?>>(new ArithmeticExEvaluator(identifierValues));
    }
    
    /// <summary>
    /// Checks only function calls. Identifiers and operators are not inspected, so a tree with no
    /// calls is valid, and a null tree is not.
    /// </summary>
    public static bool Validate(this ArithmeticExNode node)
    {
        if (node == null)
        {
            return false;
        }
        
        var functionCalls = DescendantsAndSelf(node).OfType<ArithmeticExFunctionCall>();

        foreach (var functionCall in functionCalls)
        {
            var knownFunction = ArithmeticExEvaluator.ParseKnownFunction(functionCall.FunctionName);
            if (knownFunction == ArithmeticExEvaluator.KnownFunction.Unknown)
            {
                return false;
            }

            // Null arguments count as zero. Both known functions need two arguments, so such a
            // call makes the tree invalid.
            var argsCount = functionCall.Arguments?.Count ?? 0;
            if (argsCount != ArithmeticExEvaluator.GetArgsNumber(knownFunction))
            {
                return false;
            }
        }

        return true;
    }

    private class ArithmeticExNodeEnumerable : IEnumerable<ArithmeticExNode>
    {
        private readonly ArithmeticExNode mRoot;

        public ArithmeticExNodeEnumerable(ArithmeticExNode root)
        {
            mRoot = root;
        }

        public IEnumerator<ArithmeticExNode> GetEnumerator()
        {
            return new ArithmeticExNodeEnumerator(mRoot);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Accept returns true only for nodes with children, and the visit method leaves those children
    /// in the fields below for MoveNext to push.
    /// </summary>
    private class ArithmeticExNodeEnumerator : IArithmeticExNodeVisitor<bool>, IEnumerator<ArithmeticExNode>
    {
        private readonly ArithmeticExNode root;
        /// <summary>
        /// The left operand or only child. It is pushed last so it pops first.
        /// </summary>
        private ArithmeticExNode currentSubNode1;
        /// <summary>
        /// Function-call arguments, used instead of the single-child field.
        /// </summary>
        private IReadOnlyList<ArithmeticExNode> currentSubNode1List;
        /// <summary>
        /// The right operand. It is pushed before the left one so it is yielded only after the
        /// whole left subtree.
        /// </summary>
        private ArithmeticExNode currentSubNode2;
        
        /// <summary>
        /// Holds the nodes still to be yielded. The capacity is only an initial size.
        /// </summary>
        private readonly Stack<ArithmeticExNode> stack = new(capacity: 8);

        public ArithmeticExNodeEnumerator(ArithmeticExNode root)
        {
            this.root = root;
            this.stack.Push(root);
        }

        /// <summary>
        /// Each call yields exactly one node and then queues its children. The call returns false
        /// only once the stack is empty.
        /// </summary>
        public bool MoveNext()
        {
            if (this.stack.Count < 1)
            {
                return false;
            }

            var node = this.stack.Pop();
            
            this.Current = node;
            if (node.Accept(this))
            {
                // Because the stack is last-in first-out, pushing right before left makes the left
                // subtree come out first.
                if (this.currentSubNode2 != null)
                {
                    this.stack.Push(this.currentSubNode2);
                }

                // A visit that reports children must have set one of the child fields; otherwise
                // the traversal state is inconsistent and an exception is thrown.
                if (this.currentSubNode1 == null && this.currentSubNode1List == null)
                {
                    throw new Exception("Incorrect traverse state");
                }

                if (this.currentSubNode1 != null)
                {
                    this.stack.Push(this.currentSubNode1);    
                }
                else if (this.currentSubNode1List != null)
                {
                    // Arguments are pushed from last to first so the first argument pops first.
                    // For MAX(x, y), y is pushed, then x, and x is yielded before y.
                    for (int i = this.currentSubNode1List.Count - 1; i >= 0; --i)
                    {
                        this.stack.Push(this.currentSubNode1List[i]);
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Empties the stack and re-seeds it with the root, so the next MoveNext yields the root
        /// again.
        /// </summary>
        public void Reset()
        {
            this.stack.Clear();
            this.currentSubNode1 = null;
            this.currentSubNode2 = null;
            this.stack.Push(this.root);
        }

        public ArithmeticExNode Current { get; private set; }
        
        object IEnumerator.Current => Current;

        public void Dispose()
        {
        }

        /// <summary>
        /// Every visit starts here so children left over from the previous node are never pushed
        /// again. It returns false so leaf visits can return its result directly as "no children".
        /// </summary>
        private bool ClearSubNodes()
        {
            this.currentSubNode1 = null;
            this.currentSubNode1List = null;
            this.currentSubNode2 = null;
            return false;
        }

        public bool VisitNumber(ArithmeticExNumber node)
        {
            return ClearSubNodes();
        }

        public bool VisitIdentifier(ArithmeticExIdentifier node)
        {
            return ClearSubNodes();
        }

        public bool VisitBinaryOp(ArithmeticExBinaryOp node)
        {
            ClearSubNodes();
            this.currentSubNode1 = node.Left;
            this.currentSubNode2 = node.Right;
            return true;
        }

        public bool VisitParentheses(ArithmeticExParentheses node)
        {
            ClearSubNodes();
            this.currentSubNode1 = node.Expression;
            return true;
        }

        /// <summary>
        /// A call with no arguments, or null arguments, is treated as a leaf.
        /// </summary>
        public bool VisitFunctionCall(ArithmeticExFunctionCall node)
        {
            ClearSubNodes();
            if (node.Arguments?.Count > 0)
            {
                this.currentSubNode1List = node.Arguments;
                return true;
            }
            return false;
        }
    }

    private class ArithmeticExEvaluator : IArithmeticExNodeVisitor<ValueTask<decimal?>>
    {
        public enum KnownFunction
        {
            Unknown,
            Max,
            Min
        }

        /// <summary>
        /// Maps an identifier name to its value. A null value makes the enclosing expression null.
        /// </summary>
        private readonly Func<string, ValueTask<decimal?>> identifierValues;

        public ArithmeticExEvaluator(Func<string, ValueTask<decimal?>> identifierValues)
        {
            this.identifierValues = identifierValues;
        }

        public ValueTask<decimal?> VisitNumber(ArithmeticExNumber node)
        {
            return ValueTask.FromResult<decimal?>(node.Value);
        }

        public ValueTask<decimal?> VisitIdentifier(ArithmeticExIdentifier node)
        {
            return this.identifierValues(node.Name);
        }

        /// <summary>
        /// The left side is fully awaited before the right side is started, and a null on either
        /// side returns null without applying the operator.
        /// </summary>
        public async ValueTask<decimal?> VisitBinaryOp(ArithmeticExBinaryOp node)
        {
            var left = await node.Left.Accept(this);
            if (!left.HasValue)
            {
                return default(decimal?);
            }
            
            var right = await node.Right.Accept(this);
            if (!right.HasValue)
            {
                return default(decimal?);
            }

            switch (node.Operator)
            {
                case ArithmeticExBinaryOperator.Plus:
                    return left + right;
                case ArithmeticExBinaryOperator.Minus:
                    return left - right;
                case ArithmeticExBinaryOperator.Mul:
                    return left * right;
                case ArithmeticExBinaryOperator.Div:
                    // Division by zero yields null instead of throwing. For example, 7/0 evaluates
                    // to null. Decimal overflow in any operator is not caught here.
                    if (right.Value == 0M)
                    {
                        return default(decimal?);
                    }

                    return left / right;
                default:
                    throw new ArgumentOutOfRangeException("Unknown operator: " + node.Operator);
            }
        }

        public ValueTask<decimal?> VisitParentheses(ArithmeticExParentheses node)
        {
            return node.Expression.Accept(this);
        }

        public async ValueTask<decimal?> VisitFunctionCall(ArithmeticExFunctionCall node)
        {
            var knownFunction = ParseKnownFunction(node.FunctionName);
            if (knownFunction != KnownFunction.Unknown)
            {
                // Wrong arity yields null, the same rule Validate enforces ahead of time.
                if (node.Arguments.Count != GetArgsNumber(knownFunction))
                {
                    return default(decimal?);
                }

                // Arguments are evaluated one after another in order, and the first null aborts
                // the whole call.
                var argsBuffer = new decimal[node.Arguments.Count];
                for (var i = 0; i < node.Arguments.Count; i++)
                {
                    var result = await node.Arguments[i].Accept(this);
                    if (!result.HasValue)
                    {
                        return null;
                    }

                    argsBuffer[i] = result.Value;
                }

                decimal result2;
                switch (knownFunction)
                {
                    case KnownFunction.Max:
                        // Only two slots are read; the arity check above guarantees exactly two.
                        // For example, MAX(3, 5.5) gives 5.5 and MIN(3, 5.5) gives 3.
                        result2 = Math.Max(argsBuffer[0], argsBuffer[1]);
                        break;
                    case KnownFunction.Min:
                        result2 = Math.Min(argsBuffer[0], argsBuffer[1]);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(node.FunctionName);
                }

                return result2;
            }

            // An unrecognised function name evaluates to null rather than throwing.
            return default(decimal?);
        }

        /// <summary>
        /// Unknown maps to 0 so callers can query any enum value without an exception.
        /// </summary>
        public static int GetArgsNumber(KnownFunction function)
        {
            return function switch
            {
                KnownFunction.Max => 2,
                KnownFunction.Min => 2,
                KnownFunction.Unknown => 0,
                _ => throw new ArgumentOutOfRangeException(nameof(function), function, null)
            };
        }

        /// <summary>
        /// Matching is case-insensitive under the invariant culture, so "max", "Max" and "MAX" all
        /// parse as Max. Null or empty text is Unknown.
        /// </summary>
        public static KnownFunction ParseKnownFunction(string functionName)
        {
            if (string.IsNullOrEmpty(functionName))
                return KnownFunction.Unknown;

            if (string.Equals(functionName, "MAX", StringComparison.InvariantCultureIgnoreCase))
                return KnownFunction.Max;

            if (string.Equals(functionName, "MIN", StringComparison.InvariantCultureIgnoreCase))
                return KnownFunction.Min;

            return KnownFunction.Unknown;
        }
    }
}
