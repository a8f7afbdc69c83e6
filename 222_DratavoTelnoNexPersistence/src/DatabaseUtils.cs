/*
 * Accepts an affected-row result of -1 or 1 only; any other count, such as 0 or 2, throws
 * PersistenceException with the caller's message.
 */
using Dratavo.TelnoNex.Persistence.Abstractions;

namespace Dratavo.TelnoNex.Persistence
{
    internal static class DatabaseUtils
    {
        public static void ValidateRecordUpdateResult(this int result, string errorMessage)
        {
            if (result != -1 && result != 1)
            {
                throw new PersistenceException(errorMessage);
            }
        }
    }
}
