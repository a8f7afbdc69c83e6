using System.Collections.Generic;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Reads and writes named settings stored in the database. Each setting is addressed by a string
/// name and mapped to a caller-chosen type T, so the name and the type must agree between writer
/// and reader. Reading a name with a different T than the one it was stored with will not map
/// cleanly. GetAllSettings is the bulk path that fills the settings cache. It can report failures
/// per setting through the optional errors list rather than failing the whole load, so one bad
/// setting need not stop the others from loading.
/// </summary>
public interface ISettingsDatabaseService
{
    /// <summary>
    /// Get a setting by its name
    /// </summary>
    /// <typeparam name="T">Type of the setting that you are trying to retrieve</typeparam>
    /// <param name="context">a db context</param>
    /// <param name="name">Name of the setting</param>
    /// <returns>Instance of the setting of type <see cref="T"/></returns>
    T FindSettingByName<T>(ApplicationDbContext context, string name) where T : class;

    /// <summary>
    /// Update a setting in the database
    /// </summary>
    /// <typeparam name="T">Type of the setting that you are trying to update</typeparam>
    /// <param name="context">a db context</param>
    /// <param name="t">Setting that you want to add/update</param>
    /// <param name="name">The name of the setting you want to add/update</param>
    /// <param name="logAudit">Whether to log the audit message</param>
    void UpdateSetting<T>(ApplicationDbContext context, T t, string name, bool logAudit = true);

    /// <summary>
    /// Retrieve All Settings to be use in the Settings Cache
    /// </summary>
    /// <param name="context">a db context</param>
    /// <param name="errors">a list to give to return to the caller where any errors occured when creating the settings cache</param>
    /// <returns>List of all the settings defined in the database</returns>
    SettingsConfig GetAllSettings(ApplicationDbContext context, IList<SettingRetrievalError>? errors = null);
}
