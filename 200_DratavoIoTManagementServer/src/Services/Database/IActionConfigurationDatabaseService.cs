using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Defines the contract for services that manage the creation, retrieval, deletion and update of action configurations in the database.
    /// </summary>
    public interface IActionConfigurationDatabaseService
    {
        /// <summary>
        /// Adds an action configuration to the database.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="actionConfiguration">The action configuration to add.</param>
        Task<ActionConfiguration> AddActionConfigurationAsync(ApplicationDbContext dbContext, ActionConfiguration actionConfiguration);

        /// <summary>
        /// Updates an action configuration in the database.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="actionConfiguration">The action configuration to update.</param>
        Task<(ActionConfiguration old, ActionConfiguration updated)> UpdateActionConfigurationAsync(ApplicationDbContext dbContext, ActionConfiguration actionConfiguration);

        /// <summary>
        /// Deletes action configurations from the database.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="actionConfigurationIds">The action configuration ids to delete.</param>
        Task<IEnumerable<ActionConfiguration>> DeleteActionConfigurationsAsync(ApplicationDbContext dbContext, IEnumerable<int> actionConfigurationIds);

        /// <summary>
        /// Gets all the action configurations from the database in the specified range.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="sortProperty">The property to sort by.</param>
        /// <param name="sortAsc">If the sort should be ascending.</param>
        /// <param name="skip">The amount of action configurations to skip.</param>
        /// <param name="take">The amount of action configurations to take.</param>
        public PaginatedItems<ActionConfiguration> GetAllActionConfigurations(ApplicationDbContext dbContext, string sortProperty, bool sortAsc, int skip, int take);

        /// <summary>
        /// Gets the action configuration by the specified id.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="actionConfigurationId">The action configuration id to get.</param>
        Task<ActionConfiguration> GetActionConfigurationByIdAsync(ApplicationDbContext dbContext, int actionConfigurationId);

        /// <summary>
        /// Gets the action configurations by the specified ids.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="actionConfigurationIds">The action configuration ids to get.</param>
        Task<IEnumerable<ActionConfiguration>> GetActionConfigurationByIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> actionConfigurationIds);

        /// <summary>
        /// Gets the action configurations that are mapped with the device type configurations with given DeviceType ids from the database server.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="deviceTypesIds">The device types to get.</param>
        IEnumerable<ActionConfiguration> GetActionConfigurationsByDeviceTypesIds(ApplicationDbContext dbContext, HashSet<int> deviceTypesIds);

        /// <summary>
        /// Gets the action configuration by the specified id.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="actionConfigurationId">The action configuration id to get.</param>
        ActionConfiguration GetActionConfigurationById(ApplicationDbContext dbContext, int actionConfigurationId);

        /// <summary>
        /// Gets the action configurations that are currently in use from the database.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        IEnumerable<ActionConfiguration> GetActionConfigurationsHasConfigurationAction(ApplicationDbContext dbContext);
    }
}
