/*
 * Three-valued evaluation outcome; ERROR is zero, so default values read as ERROR.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;

public enum ExpressionEvalResultEnum
{
    ERROR = 0,
    TRUE = 1,
    FALSE = 2
}
