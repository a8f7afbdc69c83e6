/*
 * Declares the contract for action configurations. It covers adding, updating, deleting and paging
 * them; looking them up by id, device type, device, stored property or group; validating
 * configuration input; and expanding a configuration into workflow operations. Every method takes
 * an ApplicationDbContext from the caller rather than creating its own.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;

namespace Dratavo.Connect.ManagementServer.Services.Configuration;

public interface IActionConfigurationService
{
    Task AddActionConfigurationAsync(ApplicationDbContext context, ActionConfigurationView actionConfigurationView);

    Task UpdateActionConfigurationAsync(ApplicationDbContext context, ActionConfigurationView actionConfigurationView);

    Task DeleteActionConfigurationByIdsAsync(ApplicationDbContext context, IEnumerable<int> actionConfigurationIds);

    /// <summary>
    /// skip counts items to pass over and take caps the page, so skip 20 with take 10 asks for the
    /// third page of ten.
    /// </summary>
    Task<PaginatedItems<ActionConfigurationView>> GetAllActionConfigurationsAsync(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);

    Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByIdsAsync(ApplicationDbContext context, IList<int> actionConfigurationIds);
    
    Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByDeviceTypeIdsAsync(ApplicationDbContext context, int[] deviceTypeIds, int? configurationId = null);
    
    Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByDeviceIdsAsync(ApplicationDbContext context, int[] deviceIds, bool skipReadOnly);
    
    /// <summary>
    /// Builds an ActionConfiguration from a raw input string, validated against the given device
    /// types and parent configuration ids.
    /// </summary>
    ActionConfiguration GetActionConfigurationWithValidation(ApplicationDbContext context, IEnumerable<int> deviceTypeIds, string configurationInputString, IList<int> parentConfigurationIds);
    
    /// <summary>
    /// take is nullable, and the tuple returns totalCount apart from the item list.
    /// </summary>
    Task<(int totalCount, List<ActionConfiguration> items)> FetchActionConfigurationListByStoredPropertyIds(ApplicationDbContext context, List<string> actionIds, int? take);
    
    Task<(int totalCount, Dictionary<int, string> items)> GetActionConfigurationsByGroupIdsAsync(ApplicationDbContext context, List<int> groupIds, int? take = null);

    List<Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> GetActionsFromConfigurationWithValidation(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds, Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action applyConfiguration, IList<int> parentConfigurationIds = null);
    
    /// <summary>
    /// configurationName is an out parameter, so every return path must assign it; a null
    /// parentIndex lets a call start with no parent index.
    /// </summary>
    List<IWorkflowOperation> GetWorkflowOperationTree(ApplicationDbContext context, int configurationId, WorkflowOperationSequentialIndex? parentIndex, out string configurationName);
    
    /// <summary>
    /// If an implementation yields lazily, the passed context must stay usable until enumeration
    /// finishes.
    /// </summary>
    IEnumerable<WorkflowAction> TraverseWorkflowActions(ApplicationDbContext context, int configurationId);
}
