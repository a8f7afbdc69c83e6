/*
 * Keeps a single SMS limit record holding a JSON payload: the update method overwrites the first
 * row's JSON or inserts a new row when the table is empty, and the read method returns that first
 * row or null.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
///     Provides all database operation for <see cref="SmsLimitInfo"/>
/// </summary>
public class SMSLimitInfoDatabaseService : ISMSLimitInfoDatabaseService
{
    /// <summary>
    ///     Update SmsLimitInfo
    /// </summary>
    public async Task UpdateSmsLimitAsync(ApplicationDbContext context, SmsLimitInfo smsLimitInfoToBeUpdated)
    {
        // Only the first row is read, with no ordering; an empty table takes the else branch and
        // gets one new row, so updates never add a second row once one exists.
        var smsLimitInfo = context.SmsLimitInfoes.FirstOrDefault();
        if (smsLimitInfo is not null)
        {
            smsLimitInfo.SmsLimitJsonInfo = smsLimitInfoToBeUpdated.SmsLimitJsonInfo;
        }
        else
        {
            smsLimitInfo = new SmsLimitInfo { SmsLimitJsonInfo = smsLimitInfoToBeUpdated.SmsLimitJsonInfo };
            _ = context.SmsLimitInfoes.Add(smsLimitInfo);
        }

        _ = await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    ///     Get SmsLimitInfo
    /// </summary>
    public async Task<SmsLimitInfo?> GetSmsLimitAsync(ApplicationDbContext context) => await context.SmsLimitInfoes.FirstOrDefaultAsync()
                                                                                                  .ConfigureAwait(false);
}
