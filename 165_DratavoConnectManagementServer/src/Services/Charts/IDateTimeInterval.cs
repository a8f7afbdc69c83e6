/*
 * Contract for chart time steps: AddTime combines a DateTimeOffset with a double amount;
 * TruncateTime maps a single timestamp.
 */
using System;

namespace Dratavo.Connect.ManagementServer.Services.Charts
{
    public interface IDateTimeInterval
    {
        DateTimeOffset AddTime(DateTimeOffset dto, double value);
        DateTimeOffset TruncateTime(DateTimeOffset dto);
    }
}
