using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;
using Dratavo.IoT.ManagementServer.Services.ActionWorkflow;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Configurations;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.IoT.ManagementServer.Services.Configuration
{
    /// <summary>
    /// Create, read, update and delete of action configurations, plus their expansion into actions
    /// and workflow operations.
    /// </summary>
    public interface IActionConfigurationService
    {
        /// <summary>
        /// Adds the configuration described by the view.
        /// </summary>
        Task AddActionConfigurationAsync(ApplicationDbContext context, ActionConfigurationView actionConfigurationView);

        /// <summary>
        /// Updates the configuration described by the view.
        /// </summary>
        Task UpdateActionConfigurationAsync(ApplicationDbContext context, ActionConfigurationView actionConfigurationView);

        /// <summary>
        /// Deletes the configurations with the given ids.
        /// </summary>
        Task DeleteActionConfigurationByIdsAsync(ApplicationDbContext context, IEnumerable<int> actionConfigurationIds);

        /// <summary>
        /// Gets all action configurations in the database, that relates to the input configuration.
        /// By having a null as the input configuration, you can get all action configurations in the database.
        /// </summary>
        /// <param name="context">Application db context</param>
        /// <param name="sortProperty">Property to sort by</param>
        /// <param name="sortAsc">User to specify whether the result must be soreted in the ascending or descending order</param>
        /// <param name="skip">Skips the first N records</param>
        /// <param name="take">Limit to the first M records</param>
        /// <returns>The action configurations, that match the criteria</returns>
        Task<PaginatedItems<ActionConfigurationView>> GetAllActionConfigurationsAsync(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);
        /// <summary>
        /// Returns only the configurations with the given ids.
        /// </summary>
        Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByIdsAsync(ApplicationDbContext context, IList<int> actionConfigurationIds);

        /// <summary>
        /// Passing a configurationId narrows the result. When it is null, only the device type ids
        /// filter.
        /// </summary>
        Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByDeviceTypeIdsAsync(ApplicationDbContext context,
            int[] deviceTypeIds, [AllowNull] int? configurationId = default);
        /// <summary>
        /// Returns the configurations for the given device ids.
        /// </summary>
        Task<IEnumerable<ActionConfigurationView>> GetActionConfigurationByDeviceIdsAsync(ApplicationDbContext context,
            int[] deviceIds);

        /// <summary>
        /// Transforms from internal entities ActionDefinition to internal entity ActionConfiguration
        /// And validate its consistency with the device types
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If requested device type is not supported</exception>
        ActionConfiguration GetActionConfigurationWithValidation(ApplicationDbContext context,
            IEnumerable<int> deviceTypeIds, string configurationInputString, IList<int> parentConfigurationIds);

        /// <summary>
        /// The total count comes back alongside the list, so callers can tell a limited result from
        /// a full one.
        /// </summary>
        Task<(int totalConfigurations, List<ActionConfiguration> configurations)> FetchActionConfigurationListByStoredPropertyIds(ApplicationDbContext context, List<string> actionIds, int? take);

        /// <summary>
        /// Retrieves action configurations by the provided group IDs.
        /// </summary>
        /// <param name="context">The application database context.</param>
        /// <param name="groupIds">List of group IDs to filter the action configurations.</param>
        /// <param name="take">Optional: The number of configurations to retrieve. If null, retrieves all configurations.</param>
        /// <returns>
        /// A Task containing a tuple:
        /// - totalConfigurations: The count of configurations retrieved.
        /// - configurationIdsNamesMap: A dictionary where keys are configuration IDs and values are configuration names.
        /// </returns>
        Task<(int totalConfigurations, Dictionary<int, string> configurationIdsNamesMap)> GetActionConfigurationsByGroupIdsAsync(
            ApplicationDbContext context, List<int> groupIds, int? take = default);

        /// <summary>
        /// Retrieve all action including dynamic parameters from action configuration.
        /// </summary>
        /// <param name="context">Application Db context</param>
        /// <param name="deviceTypeIds">Device types</param>
        /// <param name="applyConfiguration">Apply configuration model</param>
        /// <param name="parentConfigurationIds">Parent configuration ids</param>
        List<ProtocolDefinitions.Models.Actions.Action> GetActionsFromConfigurationWithValidation(ApplicationDbContext context, IReadOnlyList<int> deviceTypeIds,
            ProtocolDefinitions.Models.Actions.Action applyConfiguration, IList<int> parentConfigurationIds = null);

        /// <summary>
        /// The configuration name comes back through the out parameter. Nesting of configurations
        /// is tracked through parentConfigurationIds.
        /// </summary>
        List<IWorkflowOperation> GetWorkflowOperationTree(ApplicationDbContext context, int configurationId,
            IReadOnlyList<int> deviceTypeIds, WorkflowOperationSequentialIndex? parentIndex, out string configurationName,
            IList<int> parentConfigurationIds = null);
    }
}
