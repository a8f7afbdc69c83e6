namespace Dratavo.IoT.FileStoreService.Services
{
    /// <summary>
    /// Takes care of the config#version -backed inter-process configuration update mechanism
    ///
    /// This works by incrementing a version number stored in the database, which other instances read periodically to determine
    /// if they need to apply a configuration update.
    ///
    /// Over time this also keeps track of which instances have updated their configuration (i.e. during initial startup) and applies
    /// the configuration changes in a staggered manner (if required), so that services don't overlap in major operations.
    /// </summary>
    public interface IConfigurationUpdateService
    {
        /// <summary>
        /// Inform other instances in the cluster that relevant settings have changed, so they can apply the updated configuration
        /// </summary>
        Task InformOthersAsync();

        /// <summary>
        /// Update this cluster instance having noticed a relevant configuration update from another instance
        /// </summary>
        Task InstallMyUpdatesAsync();
    }
}
