/*
 * Declares queries and action execution at the level of protocols. Most members take an
 * ApplicationDbContext from the caller. GetProtocols and GetProtocolInstances take none, and the
 * latter pages the instances of one protocol through an ItemsQuery. ExecuteProtocolActionAsync
 * runs an instance action for a protocol id and accepts a nullable user id.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IProtocolsService
{
    #region COMMANDS

    IEnumerable<ProtocolView> GetProtocolsByDeviceType(ApplicationDbContext dbContext, int deviceTypeId);

    IEnumerable<ProtocolInfoView> GetAllProtocolInfos(ApplicationDbContext dbContext);

    IEnumerable<ProtocolActionsView> GetAllProtocolActions(ApplicationDbContext dbContext);

    IEnumerable<ActionFormView> GetProtocolActions(ApplicationDbContext dbContext, int id);

    IEnumerable<ProtocolAndAdapterInfoView> GetProtocols();

    PaginatedItems<ProtocolInstanceView> GetProtocolInstances(int protocolId, ItemsQuery query);

    Task ExecuteProtocolActionAsync(ApplicationDbContext context, int protocolId, ProtocolInstanceActionExecutionView executionView, int? userId);

    #endregion
}
