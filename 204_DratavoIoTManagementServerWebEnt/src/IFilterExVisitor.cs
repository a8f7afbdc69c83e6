using Dratavo.IoT.ManagementServer.WebEntities.Filter;
using Dratavo.IoT.ManagementServer.WebEntities.JsonSchema;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// The <c>IFilterExVisitor</c> interface representing all cases of <c>FilterEx</c> tree.
/// </summary>
public interface IFilterExVisitor
{
    /// <summary>
    /// Handler for case statement for <see cref="FilterExIdentifier"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExIdentifier"/> node.</param>
    void CaseIdentifier(FilterExIdentifier node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExIntLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExIntLiteral"/> node.</param>
    void CaseIntLiteral(FilterExIntLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExFloatLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExFloatLiteral"/> node.</param>
    void CaseFloatLiteral(FilterExFloatLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExDateTimeLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExDateTimeLiteral"/> node.</param>
    void CaseDateTimeLiteral(FilterExDateTimeLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExStringLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExStringLiteral"/> node.</param>
    void CaseStringLiteral(FilterExStringLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolBetween{T}"/> nodes.
    /// </summary>
    /// <typeparam name="T">Type parameter of the <see cref="FilterExBoolBetween{T}"/> node.</typeparam>
    /// <param name="node">A <see cref="FilterExBoolBetween{T}"/> node.</param>
    void CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue;

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolAnd"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolAnd"/> node.</param>
    void CaseBoolAnd(FilterExBoolAnd node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolOr"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolOr"/> node.</param>
    void CaseBoolOr(FilterExBoolOr node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolEq"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolEq"/> node.</param>
    void CaseBoolEq(FilterExBoolEq node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolNotEq"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolNotEq"/> node.</param>
    void CaseBoolNotEq(FilterExBoolNotEq node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolGt"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolGt"/> node.</param>
    void CaseBoolGt(FilterExBoolGt node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolGe"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolGe"/> node.</param>
    void CaseBoolGe(FilterExBoolGe node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolLt"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolLt"/> node.</param>
    void CaseBoolLt(FilterExBoolLt node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolLe"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolLe"/> node.</param>
    void CaseBoolLe(FilterExBoolLe node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolStartWith"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolStartWith"/> node.</param>
    void CaseBoolStartWith(FilterExBoolStartWith node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolEndsWith"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolEndsWith"/> node.</param>
    void CaseBoolEndsWith(FilterExBoolEndsWith node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolContains"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolContains"/> node.</param>
    void CaseBoolContains(FilterExBoolContains node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolNot"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolNot"/> node.</param>
    void CaseBoolNot(FilterExBoolNot node);
}

/// <inheritdoc cref="IFilterExVisitor"/>
/// <typeparam name="TRes">The return type.</typeparam>
/// <summary>
/// A visitor of the <c>TRes</c> type parameterized <c>FilterEx</c> tree.
/// </summary>
public interface IFilterExVisitor<out TRes>
{
    /// <summary>
    /// Handler for case statement for <see cref="FilterExIdentifier"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExIdentifier"/> node.</param>
    TRes CaseIdentifier(FilterExIdentifier node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExIntLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExIntLiteral"/> node.</param>
    TRes CaseIntLiteral(FilterExIntLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExFloatLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExFloatLiteral"/> node.</param>
    TRes CaseFloatLiteral(FilterExFloatLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExDateTimeLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExDateTimeLiteral"/> node.</param>
    TRes CaseDateTimeLiteral(FilterExDateTimeLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExStringLiteral"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExStringLiteral"/> node.</param>
    TRes CaseStringLiteral(FilterExStringLiteral node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolBetween{T}"/> nodes.
    /// </summary>
    /// <typeparam name="T">The type parameter of the <see cref="FilterExBoolBetween{T}"/> nodes.</typeparam>
    /// <param name="node">A <see cref="FilterExBoolBetween{T}"/> node.</param>
    TRes CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue;

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolAnd"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolAnd"/> node.</param>
    TRes CaseBoolAnd(FilterExBoolAnd node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolOr"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolOr"/> node.</param>
    TRes CaseBoolOr(FilterExBoolOr node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolEq"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolEq"/> node.</param>
    TRes CaseBoolEq(FilterExBoolEq node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolNotEq"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolNotEq"/> node.</param>
    TRes CaseBoolNotEq(FilterExBoolNotEq node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolGt"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolGt"/> node.</param>
    TRes CaseBoolGt(FilterExBoolGt node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolGe"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolGe"/> node.</param>
    TRes CaseBoolGe(FilterExBoolGe node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolLt"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolLt"/> node.</param>
    TRes CaseBoolLt(FilterExBoolLt node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolLe"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolLe"/> node.</param>
    TRes CaseBoolLe(FilterExBoolLe node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolStartWith"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolStartWith"/> node.</param>
    TRes CaseBoolStartWith(FilterExBoolStartWith node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolEndsWith"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolEndsWith"/> node.</param>
    TRes CaseBoolEndsWith(FilterExBoolEndsWith node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolContains"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolContains"/> node.</param>
    TRes CaseBoolContains(FilterExBoolContains node);

    /// <summary>
    /// Handler for case statement for <see cref="FilterExBoolNot"/> nodes.
    /// </summary>
    /// <param name="node">A <see cref="FilterExBoolNot"/> node.</param>
    TRes CaseBoolNot(FilterExBoolNot node);
}
