/*
 * Implements three-valued (Kleene) Not, Or and And, where Unknown means "could be either";
 * NotExpression and BasicListExpression use them to combine results.
 */
namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic
{
    internal static class TernaryLogicExtensions
    {
        /// <summary>
        /// Swaps True and False; Unknown and any undefined enum value stay Unknown.
        /// </summary>
        internal static TernaryLogic Not(TernaryLogic variable)
        {
            switch (variable)
            {
                case TernaryLogic.False: return TernaryLogic.True;
                case TernaryLogic.True: return TernaryLogic.False;
                case TernaryLogic.Unknown:
                default: return TernaryLogic.Unknown;
            }
        }

        /// <summary>
        /// True on either side gives True whatever the order; otherwise any Unknown gives Unknown
        /// (Or(Unknown, False) is Unknown), and only False with False gives False.
        /// </summary>
        internal static TernaryLogic Or(TernaryLogic variable1, TernaryLogic variable2)
        {
            switch (variable1)
            {
                case TernaryLogic.False:
                    if (variable2 == TernaryLogic.False) return TernaryLogic.False;
                    if (variable2 == TernaryLogic.True) return TernaryLogic.True;
                    else return TernaryLogic.Unknown;
                case TernaryLogic.True: return TernaryLogic.True;
                case TernaryLogic.Unknown:
                    if (variable2 == TernaryLogic.False) return TernaryLogic.Unknown;
                    if (variable2 == TernaryLogic.True) return TernaryLogic.True;
                    else return TernaryLogic.Unknown;
                default: return TernaryLogic.Unknown;
            }
        }

        /// <summary>
        /// False on either side gives False; otherwise Unknown spreads (And(Unknown, True) is
        /// Unknown), and only True with True gives True, so BasicListExpression can stop at the
        /// first False.
        /// </summary>
        internal static TernaryLogic And(TernaryLogic variable1, TernaryLogic variable2)
        {
            switch (variable1)
            {
                case TernaryLogic.True:
                    if (variable2 == TernaryLogic.False) return TernaryLogic.False;
                    if (variable2 == TernaryLogic.True) return TernaryLogic.True;
                    else return TernaryLogic.Unknown;
                case TernaryLogic.False: return TernaryLogic.False;
                case TernaryLogic.Unknown:
                    if (variable2 == TernaryLogic.False) return TernaryLogic.False;
                    if (variable2 == TernaryLogic.True) return TernaryLogic.Unknown;
                    else return TernaryLogic.Unknown;
                default: return TernaryLogic.Unknown;
            }
        }
    }
}
