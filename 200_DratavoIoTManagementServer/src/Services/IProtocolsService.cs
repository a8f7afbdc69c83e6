using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.IoT.ManagementServer.WebEntities.ProtocolEntities;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Service to manage protocol related operations.
/// </summary>
public interface IProtocolsService
{
    /// <summary>
    /// Gets protocols available for given device type.
    /// </summary>
    IEnumerable<ProtocolView> GetProtocolsByDeviceType(ApplicationDbContext dbContext, int deviceTypeId);

    /// <summary>
    /// Gets list of all protocols and their respective adapters.
    /// </summary>
    IEnumerable<ProtocolInfoView> GetAllProtocolInfos(ApplicationDbContext dbContext);

    /// <summary>
    /// Gets list of all protocols along with the corresponding action forms.
    /// </summary>
    IEnumerable<ProtocolActionsView> GetAllProtocolActions(ApplicationDbContext dbContext);

    /// <summary>
    /// Gets protocol actions for given protocol id.
    /// </summary>
    IEnumerable<ActionFormView> GetProtocolActions(ApplicationDbContext dbContext, int id);

    /// <summary>
    /// Returns protocols together with their adapter info. Unlike the other methods of this service
    /// it takes no database context, so it cannot read uncommitted changes from a caller's context.
    /// </summary>
    IEnumerable<ProtocolAndAdapterInfoView> GetProtocols();

    /// <summary>
    /// Returns one page of instance views for a protocol, shaped by the ItemsQuery. This method
    /// also takes no database context.
    /// </summary>
    PaginatedItems<ProtocolInstanceView> GetProtocolInstances(int protocolId, ItemsQuery query);

    /// <summary>
    /// Runs Device Protocol Action
    /// </summary>
    Task ExecuteProtocolActionAsync(ApplicationDbContext context, int protocolId, ProtocolInstanceActionExecutionView executionView, int? userId);
}
