/*
 * Binary arithmetic operators numbered from one, so zero names none.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities;

public enum ArithmeticExBinaryOperator
{
    Plus = 1,
    Minus = 2,
    Mul = 3,
    Div = 4
}
