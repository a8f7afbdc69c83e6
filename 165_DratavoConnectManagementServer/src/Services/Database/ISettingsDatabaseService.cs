using System.Collections.Generic;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// MSCs database service for managing the application settings.
/// </summary>
public interface ISettingsDatabaseService
{
    /// <summary>
    /// Gets a single setting with the given name. Note that each setting has its own data type,
    /// which is defined in the named constants in <see cref="SettingsConfig"/>
    /// </summary>
    /// <param name="context">Database context with active transaction object.</param>
    /// <param name="name">The name of the setting to fetch</param>
    T FindSettingByName<T>(ApplicationDbContext context, string name) where T : class;

    /// <summary>
    /// Updates a single setting with the given properties
    /// </summary>
    /// <param name="context">Database context with active transaction object.</param>
    /// <param name="t">The value of the setting</param>
    /// <param name="name">The name of the setting to fetch</param>
    /// <param name="logAudit">
    /// Determines if we should log that a setting has been changed (in the logs).
    /// Set this to false when batch updating settings to avoid spamming code events
    /// </param>
    void UpdateSetting<T>(ApplicationDbContext context, T t, string name, bool logAudit = true);

    /// <summary>
    /// Gets a collection of all the settings in the database
    /// </summary>
    /// <param name="context">Database context with active transaction object.</param>
    /// <param name="errors">An optional error list container to hold errors when fetching the settings</param>
    SettingsConfig GetAllSettings(ApplicationDbContext context, IList<SettingRetrievalError> errors = null);
}
