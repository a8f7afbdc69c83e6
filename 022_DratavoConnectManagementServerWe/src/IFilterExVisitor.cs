namespace Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// Visitor Design Pattern for Filter Expression
/// </summary>
public interface IFilterExVisitor
{
    /// <summary>
    /// Filter Expression Case for Identifier
    /// </summary>
    /// <param name="node">Expression Identifier</param>
    void CaseIdentifier(FilterExIdentifier node);

    /// <summary>
    /// Filter Expression Case for Int Value
    /// </summary>
    /// <param name="node">Expression Int Literal</param>
    void CaseIntLiteral(FilterExIntLiteral node);

    /// <summary>
    /// Filter Expression Case for Float Value
    /// </summary>
    /// <param name="node">Expression Float Literal</param>
    void CaseFloatLiteral(FilterExFloatLiteral node);

    /// <summary>
    /// Filter Expression Case for Date Time Value
    /// </summary>
    /// <param name="node">Expression Date Time Literal</param>
    void CaseDateTimeLiteral(FilterExDateTimeLiteral node);

    /// <summary>
    /// Filter Expression Case for String Value
    /// </summary>
    /// <param name="node">Expression String Literal</param>
    void CaseStringLiteral(FilterExStringLiteral node);

    /// <summary>
    /// Filter Expression Case for Between Expression
    /// </summary>
    /// <typeparam name="T">The type of the limit values provided</typeparam>
    /// <param name="node">Expression Boolean Between</param>
    void CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue;

    /// <summary>
    /// Filter Expression Case for And Condition
    /// </summary>
    /// <param name="node">Expression Boolean And</param>
    void CaseBoolAnd(FilterExBoolAnd node);

    /// <summary>
    /// Filter Expression Case for Or Condition
    /// </summary>
    /// <param name="node">Expression Boolean Or</param>
    void CaseBoolOr(FilterExBoolOr node);

    /// <summary>
    /// Filter Expression Case for Equality Condition
    /// </summary>
    /// <param name="node">Expression Boolean Eq</param>
    void CaseBoolEq(FilterExBoolEq node);

    /// <summary>
    /// Filter Expression Case for Not Equal Condition
    /// </summary>
    /// <param name="node">Expression Boolean NotEq</param>
    void CaseBoolNotEq(FilterExBoolNotEq node);

    /// <summary>
    /// Filter Expression Case for Greater Than Condition
    /// </summary>
    /// <param name="node">Expression Boolean Gt</param>
    void CaseBoolGt(FilterExBoolGt node);

    /// <summary>
    /// Filter Expression Case for Greater Than or Equal to Condition
    /// </summary>
    /// <param name="node">Expression Boolean Ge</param>
    void CaseBoolGe(FilterExBoolGe node);

    /// <summary>
    /// Filter Expression Case for Less Than Condition
    /// </summary>
    /// <param name="node">Expression Boolean Lt</param>
    void CaseBoolLt(FilterExBoolLt node);

    /// <summary>
    /// Filter Expression Case for Less Than or Equal to Condition
    /// </summary>
    /// <param name="node">Expression Boolean Le</param>
    void CaseBoolLe(FilterExBoolLe node);

    /// <summary>
    /// Filter Expression Case for Starts with Condition
    /// </summary>
    /// <param name="node">Expression Boolean StartWith</param>
    void CaseBoolStartWith(FilterExBoolStartWith node);

    /// <summary>
    /// Filter Expression Case for Ends Condition
    /// </summary>
    /// <param name="node">Expression Boolean EndsWith</param>
    void CaseBoolEndsWith(FilterExBoolEndsWith node);

    /// <summary>
    /// Filter Expression Case for Contains Condition
    /// </summary>
    /// <param name="node">Expression Boolean Contains</param>
    void CaseBoolContains(FilterExBoolContains node);

    /// <summary>
    /// Filter Expression Case for Not Condition
    /// </summary>
    /// <param name="node">Expression Boolean Not</param>
    void CaseBoolNot(FilterExBoolNot node);
}

/// <summary>
/// Generic Visitor Design Pattern for Filter Expression
/// </summary>
/// <typeparam name="TRes">Return type of this visitor methods</typeparam>
public interface IFilterExVisitor<out TRes>
{
    /// <summary>
    /// Filter Expression Case for Identifier
    /// </summary>
    /// <param name="node">Expression Identifier</param>
    TRes CaseIdentifier(FilterExIdentifier node);

    /// <summary>
    /// Filter Expression Case for Int Value
    /// </summary>
    /// <param name="node">Expression Int Literal</param>
    TRes CaseIntLiteral(FilterExIntLiteral node);

    /// <summary>
    /// Filter Expression Case for Float Value
    /// </summary>
    /// <param name="node">Expression Float Literal</param>
    TRes CaseFloatLiteral(FilterExFloatLiteral node);

    /// <summary>
    /// Filter Expression Case for Date Time Value
    /// </summary>
    /// <param name="node">Expression Date Time Literal</param>
    TRes CaseDateTimeLiteral(FilterExDateTimeLiteral node);

    /// <summary>
    /// Filter Expression Case for String Value
    /// </summary>
    /// <param name="node">Expression String Literal</param>
    TRes CaseStringLiteral(FilterExStringLiteral node);

    /// <summary>
    /// Filter Expression Case for Between Expression
    /// </summary>
    /// <typeparam name="T">The type of the limit values provided</typeparam>
    /// <param name="node">Expression Boolean Between</param>
    TRes CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue;

    /// <summary>
    /// Filter Expression Case for And Condition
    /// </summary>
    /// <param name="node">Expression Boolean And</param>
    TRes CaseBoolAnd(FilterExBoolAnd node);

    /// <summary>
    /// Filter Expression Case for Or Condition
    /// </summary>
    /// <param name="node">Expression Boolean Or</param>
    TRes CaseBoolOr(FilterExBoolOr node);

    /// <summary>
    /// Filter Expression Case for Equality Condition
    /// </summary>
    /// <param name="node">Expression Boolean Eq</param>
    TRes CaseBoolEq(FilterExBoolEq node);

    /// <summary>
    /// Filter Expression Case for Not Equal Condition
    /// </summary>
    /// <param name="node">Expression Boolean NotEq</param>
    TRes CaseBoolNotEq(FilterExBoolNotEq node);

    /// <summary>
    /// Filter Expression Case for Greater Than Condition
    /// </summary>
    /// <param name="node">Expression Boolean Gt</param>
    TRes CaseBoolGt(FilterExBoolGt node);

    /// <summary>
    /// Filter Expression Case for Greater Than or Equal to Condition
    /// </summary>
    /// <param name="node">Expression Boolean Ge</param>
    TRes CaseBoolGe(FilterExBoolGe node);

    /// <summary>
    /// Filter Expression Case for Less Than Condition
    /// </summary>
    /// <param name="node">Expression Boolean Lt</param>
    TRes CaseBoolLt(FilterExBoolLt node);

    /// <summary>
    /// Filter Expression Case for Less Than or Equal to Condition
    /// </summary>
    /// <param name="node">Expression Boolean Le</param>
    TRes CaseBoolLe(FilterExBoolLe node);

    /// <summary>
    /// Filter Expression Case for Starts with Condition
    /// </summary>
    /// <param name="node">Expression Boolean StartWith</param>
    TRes CaseBoolStartWith(FilterExBoolStartWith node);

    /// <summary>
    /// Filter Expression Case for Ends Condition
    /// </summary>
    /// <param name="node">Expression Boolean EndsWith</param>
    TRes CaseBoolEndsWith(FilterExBoolEndsWith node);

    /// <summary>
    /// Filter Expression Case for Contains Condition
    /// </summary>
    /// <param name="node">Expression Boolean Contains</param>
    TRes CaseBoolContains(FilterExBoolContains node);

    /// <summary>
    /// Filter Expression Case for Not Condition
    /// </summary>
    /// <param name="node">Expression Boolean Not</param>
    TRes CaseBoolNot(FilterExBoolNot node);
}
