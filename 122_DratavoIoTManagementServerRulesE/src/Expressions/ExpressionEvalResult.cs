/*
 * Holds a three-state evaluation result and folds another result into it with boolean AND or OR.
 * The combiners produce only TRUE or FALSE, so an ERROR on either side is absorbed.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions
{
    public class ExpressionEvalResult
    {
        internal ExpressionEvalResultEnum result;

        internal ExpressionEvalResult(bool initialFlag)
        {
            if (initialFlag)
                result = ExpressionEvalResultEnum.TRUE;
            else
                result = ExpressionEvalResultEnum.FALSE;
        }

        public void OrWith(ExpressionEvalResult other)
        {
            // ERROR counts as not TRUE, so ERROR OR TRUE is TRUE and ERROR OR FALSE is FALSE.
            if (this.result == ExpressionEvalResultEnum.TRUE || other.result == ExpressionEvalResultEnum.TRUE)
                this.result = ExpressionEvalResultEnum.TRUE;
            else
                this.result = ExpressionEvalResultEnum.FALSE;
        }

        public void AndWith(ExpressionEvalResult other)
        {
            // Only TRUE AND TRUE stays TRUE, and ERROR with anything becomes FALSE.
            if (this.result == ExpressionEvalResultEnum.TRUE && other.result == ExpressionEvalResultEnum.TRUE)
                this.result = ExpressionEvalResultEnum.TRUE;
            else
                this.result = ExpressionEvalResultEnum.FALSE;
        }
    }
}
