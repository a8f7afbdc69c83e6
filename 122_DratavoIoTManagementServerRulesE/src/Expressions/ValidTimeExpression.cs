using System;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions
{
    //we need a way to retest something after a period.  We can run a rule on an interval and use an expression to pick out the "whens".
    internal class ValidTimeExpression : IExpression
    {
        public DayOfWeek fromWeekday;
        public DateTimeOffset fromTime;
        public DayOfWeek toWeekday;
        public DateTimeOffset toTime;

        /// <summary>
        /// Uses the server's local time, and only the weekday and time of day of fromTime and
        /// toTime matter. Times are checked only on the boundary days: for Monday 08:00 to Friday
        /// 17:00, Tuesday 03:00 is TRUE and Monday 07:59 is FALSE.
        /// </summary>
        public ExpressionEvalResult EvaluateExpression(RuleEvalContext rec, ExpressionDebugTree debugTree)
        {
            if (debugTree != null)
            {
                debugTree.PushNew();
                debugTree.SetType("ValidTimeExpression");
            }
            var evalResult = new ExpressionEvalResult(true);
            DateTimeOffset now = DateTimeOffset.Now;

            if (OutsideOfDayRange(now.DayOfWeek, this.fromWeekday, this.toWeekday)) //If the can time is outside of the day range we evaluate for, will always return false.
                evalResult.result = ExpressionEvalResultEnum.FALSE;
            else if (now.DayOfWeek == this.fromWeekday && now.TimeOfDay < fromTime.TimeOfDay)
                evalResult.result = ExpressionEvalResultEnum.FALSE;
            else if (now.DayOfWeek == this.toWeekday && now.TimeOfDay > toTime.TimeOfDay)
                evalResult.result = ExpressionEvalResultEnum.FALSE;

            if (debugTree != null)
            {
                debugTree.AddInfo(ToStringDebug());
                debugTree.SetResult(evalResult.result);
                debugTree.Pop();
            }

            return evalResult;
        }

        //If the start date is less then or equal to the end date (example Monday - Sunday), we use a normal to and from.
        //If they are not (example Sunday - Monday), we use the opposite (ex: less than fromWeekDay and more than toWeekDay, instead of less than fromWeekDay or more than toWeekDay)
        public static bool OutsideOfDayRange(DayOfWeek testDate, DayOfWeek start, DayOfWeek end)
        {
            // DayOfWeek numbers Sunday as 0. With start Friday (5) and end Monday (1), Wednesday
            // (3) is outside because 3 < 5 and 3 > 1. Sunday (0) is inside because 0 < 5 fails.
            if (start <= end)
                return testDate < start || testDate > end;
            return testDate < start && testDate > end;
        }

        public bool UsesProperty(string propertyId)
        {
            return false;
        }

        string ToStringDebug()
        {
            return $" {fromWeekday}@{fromTime.ToString("HH:mm:ss")} to {toWeekday}@{toTime.ToString("HH:mm:ss")}";
        }

        public override string ToString()
        {
            return $" {fromWeekday}@{fromTime.ToString("HH:mm:ss")} to {toWeekday}@{toTime.ToString("HH:mm:ss")}";
        }
    }
}
