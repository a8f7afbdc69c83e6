using System.Collections;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Dratavo.CloudLink.Broker.Abstractions;


namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     The administration utilities.
/// </summary>
internal static class AdministrationUtils
{
    /// <summary>
    ///     Converts the given object to a <see cref="Hashtable" />.
    /// </summary>
    /// <param name="obj">
    ///     The object.
    /// </param>
    /// <returns>
    ///     The <see cref="Hashtable" /> object.
    /// </returns>
    public static Hashtable ToHashTable(object obj)
    {
        var table = new Hashtable();
        // Only public instance properties are read, and each getter runs once; a null value is
        // stored as a null entry.
        foreach (PropertyInfo property in obj.GetType().GetProperties())
        {
            // Hashtable.Add throws on a duplicate key, which cannot happen here because property
            // names are unique per type.
            table.Add(property.Name, property.GetValue(obj));
        }

        return table;
    }

    /// <summary>
    ///     Gets the database configuration instance from the 'appSettings.json' file.
    /// </summary>
    /// <param name="appSettingsFilePath">
    ///     The path to the 'appSettings.json' file.
    /// </param>
    /// <returns>
    ///     The <see cref="DatabaseConfiguration" /> instance.
    /// </returns>
    public static DatabaseConfiguration GetDatabaseConfiguration(string appSettingsFilePath)
    {
        // Checked up front so a missing file surfaces as FileNotFoundException with the path,
        // rather than as a configuration builder error.
        if (!File.Exists(appSettingsFilePath))
        {
            throw new FileNotFoundException(appSettingsFilePath);
        }

        var builder = new ConfigurationBuilder();
        builder.AddJsonFile(appSettingsFilePath);

        // Binding returns null when the "DatabaseConfiguration" section is absent; the
        // null-forgiving operator only silences the warning, so callers see a null reference.
        var section = builder.Build().GetSection("DatabaseConfiguration");
        return section.Get<DatabaseConfiguration>()!;
    }

    /// <summary>
    ///     Gets the AWS configuration instance from the 'appSettings.json' file.
    /// </summary>
    /// <param name="appSettingsFilePath">
    ///     The path to the 'appSettings.json' file.
    /// </param>
    /// <returns>
    ///     The <see cref="CloudParameterStoreConfiguration" /> instance.
    /// </returns>
    public static CloudParameterStoreConfiguration GetAwsSystemManagerConfiguration(string appSettingsFilePath)
    {
        // Same existence check as GetDatabaseConfiguration, kept so each reader works on its own.
        if (!File.Exists(appSettingsFilePath))
        {
            throw new FileNotFoundException(appSettingsFilePath);
        }

        var builder = new ConfigurationBuilder();
        builder.AddJsonFile(appSettingsFilePath);

        // Reads the "Aws" section; a missing section yields null despite the null-forgiving
        // operator.
        var section = builder.Build().GetSection("Aws");
        return section.Get<CloudParameterStoreConfiguration>()!;
    }
}
