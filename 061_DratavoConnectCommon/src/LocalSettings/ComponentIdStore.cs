/*
 * Keeps a GUID string that identifies one service instance, stored through ObjectPersister in
 * ComponentIdStore.dat. The file lives in a Settings folder under the service folder. For example,
 * the subfolder "Dratavo.Connect.Service" has its prefix trimmed, giving
 * CommonApplicationData/DRATAVO/Connect/Service/Settings/ComponentIdStore.dat. GetComponentId
 * creates the value on first use, while GetComponentIdIfStoreExists only reads the file.
 */
using System;
using System.IO;
using System.Text.Json;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.LocalSettings;

/// <summary>
/// This guid is the unique ID of a DRATAVO Connect service instance.
/// </summary>
public class ComponentIdStore : ObjectPersister
{
    public static string FileName = "ComponentIdStore.dat";

    /// <summary>
    /// With no subfolder, the path is built from the entry assembly name with its prefix trimmed.
    /// </summary>
    public ComponentIdStore(ILogWrapper log)
        : base(GetPath(), null, log)
    {
    }

    public ComponentIdStore(string componentSettingSubFolder, ILogWrapper log, FileContainer container = null)
        : base(GetPath(componentSettingSubFolder), null, log, container)
    {
    }

    public string GetComponentId()
    {
        var guid = Read<string>();
        // When nothing is stored yet, a new GUID is generated and written, so later calls return
        // the same value.
        if (guid == null)
        {
            guid = Guid.NewGuid().ToString();
            Write(guid, false);
        }
        return guid;
    }

    /// <summary>
    /// Returns the component id if a component id store exists in the DRATAVO Connect settings folder.
    /// Returns null otherwise.
    /// </summary>
    public static string GetComponentIdIfStoreExists(string componentSettingSubFolder, ILogWrapper log)
    {
        try
        {
            var storePath = GetPath(componentSettingSubFolder);

            if (!File.Exists(storePath))
            {
                log.Debug($"No component ID store found at {storePath}");
                return null;
            }

            var componentId = JsonSerializer.Deserialize<string>(File.ReadAllBytes(storePath), JsonSerializerUtilities.DefaultOptions);
            // Guid.TryParse returns false for null, so a file holding JSON null is also reported
            // as not a GUID.
            if (!Guid.TryParse(componentId, out _))
            {
                log.Warn($"Component ID {componentId} read from component ID store at {storePath} is not a GUID");
                return null;
            }
            return componentId;
        }
        catch (Exception e)
        {
            // Any read or parse error is logged and turned into null.
            log.Error("Exception when getting component ID from store", e);
            return null;
        }
    }

    private static string GetPath(string componentSettingSubFolder = null)
    {
        return Path.Combine(Paths.GetPathSettingsForConnectService(componentSettingSubFolder), FileName);
    }
}
