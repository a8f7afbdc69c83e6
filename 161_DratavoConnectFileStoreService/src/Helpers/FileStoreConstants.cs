using System;
using System.Collections.Generic;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.FileStoreService.Helpers;

public static class FileStoreConstants
{
    /// <summary>
    /// The settings file: Config/appsettings.json in the FileStoreService folder of the Connect
    /// data root (on Linux /usr/share/DRATAVO/Connect/FileStoreService/Config/appsettings.json).
    /// </summary>
    public static readonly string AppConfigPath = Paths.GetPathForAppConfigJson(ComponentType.FileStoreService.ToString());

    /// <summary>
    /// How often RecurringJob reloads the database settings and applies pending config updates.
    /// </summary>
    public static readonly TimeSpan RecurringJobInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Files that may hold private keys are always stored encrypted.
    /// </summary>
    public static readonly HashSet<string> FileExtensionsToProtect = new(StringComparer.OrdinalIgnoreCase) { ".pfx", ".p12", ".key", ".pem" };
}
