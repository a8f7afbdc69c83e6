namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// The interface representing a visitor for traversing the different nodes in a arithmetic expression tree.
/// </summary>
public interface IArithmeticExNodeVisitor
{
    /// <summary>
    /// Visits an <see cref="ArithmeticExNumber"/> node.
    /// </summary>
    /// <param name="node">The number node to be visited.</param>
    void VisitNumber(ArithmeticExNumber node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExIdentifier"/> node.
    /// </summary>
    /// <param name="node">The identifier node to be visited.</param>
    void VisitIdentifier(ArithmeticExIdentifier node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExBinaryOp"/> node.
    /// </summary>
    /// <param name="node">The binary operation node to be visited.</param>
    void VisitBinaryOp(ArithmeticExBinaryOp node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExParentheses"/> node.
    /// </summary>
    /// <param name="node">The parentheses node to be visited.</param>
    void VisitParentheses(ArithmeticExParentheses node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExFunctionCall"/> node.
    /// </summary>
    /// <param name="node">The function call node to be visited.</param>
    void VisitFunctionCall(ArithmeticExFunctionCall node);
}

/// <summary>
/// The interface representing a visitor for traversing the different nodes in a arithmetic expression tree.
/// </summary>
/// <typeparam name="T">Return type of this visitor methods.</typeparam>
public interface IArithmeticExNodeVisitor<out T>
{
    /// <summary>
    /// Visits an <see cref="ArithmeticExNumber"/> node.
    /// </summary>
    /// <param name="node">The number node to be visited.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExNumber"/> node.</returns>
    T VisitNumber(ArithmeticExNumber node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExIdentifier"/> node.
    /// </summary>
    /// <param name="node">The identifier node to be visited.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExIdentifier"/> node.</returns>
    T VisitIdentifier(ArithmeticExIdentifier node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExBinaryOp"/> node.
    /// </summary>
    /// <param name="node">The binary operation node to be visited.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExBinaryOp"/> node.</returns>
    T VisitBinaryOp(ArithmeticExBinaryOp node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExParentheses"/> node.
    /// </summary>
    /// <param name="node">The parentheses node to be visited.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExParentheses"/> node.</returns>
    T VisitParentheses(ArithmeticExParentheses node);

    /// <summary>
    /// Visits an <see cref="ArithmeticExFunctionCall"/> node.
    /// </summary>
    /// <param name="node">The function call node to be visited.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExFunctionCall"/> node.</returns>
    T VisitFunctionCall(ArithmeticExFunctionCall node);
}

/// <summary>
/// The interface representing a visitor for traversing the different nodes in a arithmetic expression tree.
/// </summary>
/// <typeparam name="T">Return type of this visitor methods.</typeparam>
/// <typeparam name="TArg">The argument used for the visit. The caller can utilize the type
/// and value of the argument to, i.e. perform an operation or compare result.</typeparam>
public interface IArithmeticExNodeVisitor<out T, in TArg>
{
    /// <summary>
    /// Visits an <see cref="ArithmeticExNumber"/> node.
    /// </summary>
    /// <param name="node">The number node to be visited.</param>
    /// <param name="arg">The argument that will be used for the visit.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExNumber"/> node.</returns>
    T VisitNumber(ArithmeticExNumber node, TArg arg);

    /// <summary>
    /// Visits an <see cref="ArithmeticExIdentifier"/> node.
    /// </summary>
    /// <param name="node">The identifier node to be visited.</param>
    /// <param name="arg">The argument that will be used for the visit.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExIdentifier"/> node.</returns>
    T VisitIdentifier(ArithmeticExIdentifier node, TArg arg);

    /// <summary>
    /// Visits an <see cref="ArithmeticExBinaryOp"/> node.
    /// </summary>
    /// <param name="node">The binary operation node to be visited.</param>
    /// <param name="arg">The argument that will be used for the visit.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExBinaryOp"/> node.</returns>
    T VisitBinaryOp(ArithmeticExBinaryOp node, TArg arg);

    /// <summary>
    /// Visits an <see cref="ArithmeticExParentheses"/> node.
    /// </summary>
    /// <param name="node">The parentheses node to be visited.</param>
    /// <param name="arg">The argument that will be used for the visit.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExParentheses"/> node.</returns>
    T VisitParentheses(ArithmeticExParentheses node, TArg arg);

    /// <summary>
    /// Visits an <see cref="ArithmeticExFunctionCall"/> node.
    /// </summary>
    /// <param name="node">The function call node to be visited.</param>
    /// <param name="arg">The argument that will be used for the visit.</param>
    /// <returns>The result of evaluating the <see cref="ArithmeticExFunctionCall"/> node.</returns>
    T VisitFunctionCall(ArithmeticExFunctionCall node, TArg arg);
}
