/*
 * Production ITimeSupplier that returns the system clock's current UTC time.
 */
using System;

namespace Dratavo.CloudLink.Common
{
    public sealed class TimeSupplier : ITimeSupplier
    {
        public DateTime GetUtcNow() 
        {
            return DateTime.UtcNow;
        }
    }
}
