/*
 * Declares asynchronous read and update of the SMS limit info; the getter takes no id.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface ISMSLimitInfoDatabaseService
{
    Task UpdateSmsLimitAsync(ApplicationDbContext context, SmsLimitInfo smsLimitInfoToBeUpdated);
    Task<SmsLimitInfo> GetSmsLimitAsync(ApplicationDbContext context);
}
