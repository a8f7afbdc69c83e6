/*
 * Declares the database-level contract for action configurations, which works on
 * ActionConfiguration entities rather than views. It offers async and synchronous lookups by id,
 * lookups by device types and paging, and it returns the affected entities from add, update and
 * delete.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface IActionConfigurationDatabaseService
{
    Task<ActionConfiguration> AddActionConfigurationAsync(ApplicationDbContext dbContext, ActionConfiguration actionConfiguration);

    /// <summary>
    /// Both tuple elements are nullable, so callers must handle either Updated or Old being null.
    /// </summary>
    Task<(ActionConfiguration? Updated, ActionConfiguration? Old)> UpdateActionConfigurationAsync(ApplicationDbContext dbContext, ActionConfiguration actionConfiguration);
    
    /// <summary>
    /// Returns the removed configurations.
    /// </summary>
    Task<IEnumerable<ActionConfiguration>> DeleteActionConfigurationsAsync(ApplicationDbContext dbContext, IEnumerable<int> actionConfigurationIds);

    /// <summary>
    /// Synchronous, unlike the add, update and delete calls.
    /// </summary>
    PaginatedItems<ActionConfiguration> GetAllActionConfigurations(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take);
    
    Task<ActionConfiguration> GetActionConfigurationByIdAsync(ApplicationDbContext dbContext, int actionConfigurationId);
    
    Task<IEnumerable<ActionConfiguration>> GetActionConfigurationByIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> actionConfigurationIds);
    
    /// <summary>
    /// A HashSet collapses duplicate device type ids before the lookup.
    /// </summary>
    IEnumerable<ActionConfiguration> GetActionConfigurationsByDeviceTypesIds(ApplicationDbContext dbContext, HashSet<int> deviceTypesIds);
    
    /// <summary>
    /// Synchronous counterpart of the async id lookup.
    /// </summary>
    ActionConfiguration GetActionConfigurationById(ApplicationDbContext dbContext, int actionConfigurationId);
    
    IEnumerable<ActionConfiguration>GetActionConfigurationsHasConfigurationAction(ApplicationDbContext dbContext);
}
