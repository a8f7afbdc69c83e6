/*
 * Accepts only DateTime values of kind Utc and returns an exception for Local or Unspecified.
 * Every output is relabelled as Utc without shifting its clock time.
 */
using System;

namespace Dratavo.Data.SqlClient.TypeGuards
{
    public class DateTimeGuard : ITypeGuard<DateTime>
    {
        #region ITypeGuard

        public Exception ValidateInput(DateTime value)
        {
            return value.Kind == DateTimeKind.Utc
                ? null
                : new InvalidTimeZoneException("Non-UTC DateTime values are prohibited.");
        }
        public DateTime TransformOutput(DateTime value) => DateTime.SpecifyKind(value, DateTimeKind.Utc);

        #endregion
    }
}
