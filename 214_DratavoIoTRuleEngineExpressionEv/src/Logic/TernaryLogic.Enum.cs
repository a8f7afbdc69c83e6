/*
 * Three-valued result of every expression; Unknown is zero, so a default value reads as Unknown.
 */
namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic
{
    public enum TernaryLogic
    {
        Unknown = 0,
        True,
        False
    }
}
