/*
 * Declares asynchronous reading and updating of SMS limit information, with the caller supplying
 * the ApplicationDbContext on each call.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface ISMSLimitInfoDatabaseService
    {
        Task UpdateSmsLimitAsync(ApplicationDbContext context, SmsLimitInfo smsLimitInfoToBeUpdated);

        Task<SmsLimitInfo> GetSmsLimitAsync(ApplicationDbContext context);
    }
}
