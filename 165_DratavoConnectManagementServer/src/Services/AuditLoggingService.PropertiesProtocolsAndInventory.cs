/*
 * Turns certificate template, custom attribute, saved search, protocol adapter, protocol instance
 * and network inventory changes into audit log events. Most public methods check ShouldLog and
 * return early when it is false. They then build an event with CreateLogEvent from a source, an
 * action, a readable description and optional new and old values, and pass it to
 * AuditLogProcessorService.LogEvent along with AuditTarget entries that name the affected
 * entities. The update methods do not call ShouldLog here; they hand a label, both values, a name
 * selector and a target factory to LogEntityUpdate. Bulk deletes and device edits write one event
 * per item, so each entry links to its own entity.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SavedSearches;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// AuditLoggingService provides methods for logging mgmt server specific (web context related) events.
/// </summary>
public partial class AuditLoggingService : IAuditLoggingService
{
    /// <summary>
    /// Certificate template created log
    /// </summary>
    public void CertTemplateCreated(int templateId, CertificateTemplate template)
    {
        // Returning before CreateLogEvent means no description or target is built when logging is
        // off.
        if (!ShouldLog())
        {
            return;
        }

        // A creation carries only newValue, because there is no prior state to record.
        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            AuditAction.CertTemplateCreate,
            $"Created certificate template '{template.Name}'",
            newValue: template);

        // The target uses the templateId argument, not a property read from template, so the
        // caller decides which id the entry links to.
        var target = new AuditTarget(templateId, AuditTargetType.CertTemplate);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Certificate template updated log
    /// </summary>
    public void CertTemplateUpdated(int templateId, CertificateTemplate newValue, CertificateTemplate oldValue)
    {
        // The name selector supplies the text that identifies the entity, and the last lambda
        // builds the target list only when LogEntityUpdate invokes it.
        LogEntityUpdate(AuditSource.Administration,
            AuditAction.CertTemplateUpdate,
            "certificate template",
            newValue,
            oldValue,
            x => x.Name,
            () => new List<AuditTarget> { new (templateId, AuditTargetType.CertTemplate) });
    }

    /// <summary>
    /// Certificate templates deleted log 
    /// Do not combine them in the single log entry,
    /// otherwise mgmt log entry will fail to provide proper linkage
    /// </summary>
    public void CertTemplatesDeleted(IEnumerable<CertificateTemplate> templates)
    {
        if (!ShouldLog())
        {
            return;
        }

        // An empty sequence writes nothing. Each entry targets the Id read from that template,
        // because this method has no separate id argument.
        foreach (var template in templates)
        {
            var auditLogEvent = CreateLogEvent(
                   AuditSource.Administration,
                   AuditAction.CertTemplateDelete,
                   $"Deleted certificate template '{template.Name}'",
                   oldValue: template);

            var target = new AuditTarget(template.Id, AuditTargetType.CertTemplate);

            AuditLogProcessorService.LogEvent(auditLogEvent, target);
        }
    }

    /// <summary>
    /// Custom attribute created log
    /// </summary>
    public void StoredPropertyCreated(
        int id,
        StoredProperty property,
        IEnumerable<string> deviceTypeNames)
    {
        if (!ShouldLog())
        {
            return;
        }

        // BuildDeviceTypeString shortens the device type list, so a long list does not blow up the
        // description.
        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            AuditAction.StoredPropertyCreate,
            $"Created custom attribute '{property.Name}' for device types: '{BuildDeviceTypeString(deviceTypeNames)}'",
            newValue: property);

        var target = new AuditTarget(id, AuditTargetType.StoredProperty);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Custom attribute updated log
    /// </summary>
    public void StoredPropertyUpdated(int id, StoredProperty newValue, StoredProperty oldValue, IEnumerable<string> deviceTypeNames)
    {
        // The extra trailing argument carries the device type text, which the other update calls
        // in this class do not pass.
        LogEntityUpdate(AuditSource.Administration,
            AuditAction.StoredPropertyUpdate,
            "custom attribute",
            newValue,
            oldValue,
            x => x.Name,
            () => new List<AuditTarget> { new (id, AuditTargetType.StoredProperty) },
            $"for device types: '{BuildDeviceTypeString(deviceTypeNames)}'");
    }

    /// <summary>
    /// Custom attributes bulk deleted log
    /// </summary>
    public void StoredPropertiesDeleted(List<StoredProperty> properties, Dictionary<string, List<string>> storedPropertyIdToDeviceTypeNamesDict)
    {
        if (!ShouldLog())
        {
            return;
        }

        foreach (var property in properties)
        {
            // The dictionary is keyed by the string PropertyId, while the target below uses the
            // numeric Id. A property whose PropertyId is missing makes the indexer throw
            // KeyNotFoundException, and any properties before it in the list have already been
            // logged.
            var deviceTypeNames = storedPropertyIdToDeviceTypeNamesDict[property.PropertyId];

            var auditLogEvent = CreateLogEvent(
                   AuditSource.Administration,
                   AuditAction.StoredPropertyDelete,
                   $"Deleted custom attribute '{property.Name}' for device types: '{BuildDeviceTypeString(deviceTypeNames)}'",
                   oldValue: property);

            var target = new AuditTarget(property.Id, AuditTargetType.StoredProperty);

            AuditLogProcessorService.LogEvent(auditLogEvent, target);
        }
    }

    /// <summary>
    /// Build leading part of the device type name list for custom attributes 
    /// </summary>
    private string BuildDeviceTypeString(IEnumerable<string> deviceTypeNames)
    {
        // This caps how many names appear in the text. The full list is never embedded.
        const int maxDeviceTypesListed = 5;
        // Take stops after five names before they are joined. For example, seven names produce the
        // first five joined, and "..." is added below.
        var deviceTypeString = deviceTypeNames.Take(maxDeviceTypesListed).ToCommaSeparated();

        // Count() walks the sequence a second time. The ellipsis is added only when there are more
        // than five names, so exactly five names produce no "...".
        if (deviceTypeNames.Count() > maxDeviceTypesListed)
        {
            deviceTypeString += "...";
        }

        return deviceTypeString;
    }

    /// <summary>
    /// Saved search created log
    /// </summary>
    public void SavedSearchCreated(int id, SavedSearch savedSearch)
    {
        if (!ShouldLog())
        {
            return;
        }

        // SearchType is interpolated through its string form, so the description names the kind of
        // search as well as its Name.
        var auditLogEvent = CreateLogEvent(
            AuditSource.SavedSearches,
            AuditAction.SavedSearchCreate,
            $"Created {savedSearch.SearchType} saved search '{savedSearch.Name}'",
            newValue: savedSearch);

        var target = new AuditTarget(id, AuditTargetType.SavedSearch);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Saved search updated log
    /// </summary>
    public void SavedSearchUpdated(int id, SavedSearch newValue, SavedSearch oldValue)
    {
        // The label is built from newValue.SearchType, so it shows the type after the change.
        LogEntityUpdate(AuditSource.SavedSearches,
            AuditAction.SavedSearchUpdate,
            $"{newValue.SearchType} saved search",
            newValue,
            oldValue,
            x => x.Name,
            () => new List<AuditTarget> { new(id, AuditTargetType.SavedSearch) });
    }

    /// <summary>
    /// Saved search deleted log
    /// </summary>
    public void SavedSearchDeleted(int id, SavedSearch savedSearch)
    {
        // The deletion records the whole savedSearch as oldValue and targets the id argument.
        if (!ShouldLog())
        {
            return;
        }

        var auditLogEvent = CreateLogEvent(
            AuditSource.SavedSearches,
            AuditAction.SavedSearchDelete,
            $"Deleted {savedSearch.SearchType} saved search '{savedSearch.Name}'",
            oldValue: savedSearch);

        var target = new AuditTarget(id, AuditTargetType.SavedSearch);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Stored property bulk import with file through mgmt Services. 
    /// The logging of other remote actions are handled by the corresponding protocol adapter.
    /// </summary>
    public void BulkImportStoredPropertyValuesCompleted(bool success, int successCount, int failedCount, int userId, bool isForGroups)
    {
        if (!ShouldLog())
        {
            return;
        }

        // isForGroups selects between the two bulk import actions. The same flag also picks the
        // wording on the next line.
        var auditAction = isForGroups ? AuditAction.BulkImportStoredPropertyGroupValues : AuditAction.BulkImportStoredPropertyValues;
        // When the import is not for groups this is empty, so the message carries no qualifier.
        var forGroups = isForGroups ? "for groups" : string.Empty;
        // The counts and the success flag appear only in the description text, and userId is
        // passed as oldValue.
        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            auditAction,
            $"Bulk import of stored property values {forGroups} completed, success:{success}, successCount={successCount}, failedCount={failedCount} ",
            oldValue: userId);

        // No AuditTarget is attached, so the event is logged without a link to any entity.
        AuditLogProcessorService.LogEvent(auditLogEvent);
    }

    /// <summary>
    /// Protocol adapter renamed log
    /// </summary>
    public void ProtocolAdapterRenamed(int id, string newValue, string oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Both names appear in the text and are also passed positionally, new then old, as the
        // event values.
        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            AuditAction.ProtocolAdapterRename,
            $"Renamed protocol adapter from '{oldValue}' to '{newValue}'",
            newValue,
            oldValue);

        var target = new AuditTarget(id, AuditTargetType.ProtocolAdapter);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Protocol adapter deleted log
    /// </summary>
    /// <param name="id">deleted protocol adapter id</param>
    /// <param name="pa">deleted protocol adapter</param>
    /// <param name="roleIsCluster">indicates whether Mgmt Server role is Cluster</param>
    public void ProtocolAdapterDeleted(int id, ProtocolAdapter pa, bool roleIsCluster)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Only the cluster role adds a word. For example, a cluster server logs "Deleted protocol
        // adapter cluster 'A1'", and any other role leaves a blank in that position.
        var locationInfo = roleIsCluster ? "cluster" : string.Empty;

        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            AuditAction.ProtocolAdapterDelete,
            $"Deleted protocol adapter {locationInfo} '{pa.Name}'",
            oldValue: pa);

        var target = new AuditTarget(id, AuditTargetType.ProtocolAdapter);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Protocol adapter remote version update start log
    /// </summary>
    public void ProtocolAdapterVersionUpdateStarted(ProtocolAdapter pa, string newVersion, string oldVersion, string errorMessage)
    {
        if (!ShouldLog())
        {
            return;
        }

        var baseLog = "Initiated remote version update for protocol adapter " + pa.Name;

        // With no error, the text names both versions, e.g. "...protocol adapter A1 from 1.0 to
        // 2.0.". With an error, the versions are dropped from the text but are still passed as
        // values below.
        var messageText = string.IsNullOrEmpty(errorMessage)
            ? $"{baseLog} from {oldVersion} to {newVersion}."
            : $"{baseLog}, but it failed with error: {errorMessage}";

        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            AuditAction.ProtocolAdapterRemoteUpdate,
            messageText,
            newVersion,
            oldVersion);

        // The target id comes from pa.Id, not from a separate argument.
        var target = new AuditTarget(pa.Id, AuditTargetType.ProtocolAdapter);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Protocol action triggered log
    /// </summary>
    public void ProtocolActionTriggered(ProtocolActionInvocation invocation, ProtocolAdapter pa, string protocolName)
    {
        if (!ShouldLog())
        {
            return;
        }

        string description;
        var auditAction = AuditAction.ProtocolAction;
        // Action ids are matched as exact strings. Any id other than Register and Unregister falls
        // through to the generic wording, and its action stays ProtocolAction.
        switch (invocation.Action.Id)
        {
            case "Register":
                // The instance id is the first value of the first input. If there are no inputs or
                // no values, instanceId is null and the text shows "Registered instance ''".
                var input = invocation.Action.Inputs.Values.FirstOrDefault();
                var instanceId = input?.Values.Value.FirstOrDefault();

                description = $"Registered instance '{instanceId}' to protocol adapter '{pa.Name}', protocol '{protocolName}'";
                auditAction = AuditAction.ProtocolInstanceRegister;
                break;
            case "Unregister":
                // Unlike Register, Unregister reads the instance id from the invocation itself
                // rather than from the action inputs.
                description = $"Unregistered instance '{invocation.ProtocolInstanceId}' from protocol adapter '{pa.Name}', protocol '{protocolName}'";
                auditAction = AuditAction.ProtocolInstanceUnregister;
                break;
            default:
                // Four known ids map to fixed phrases. Any other id uses the action Name, or the
                // Id when Name is null. For example, Id "Reboot" with a null Name yields "Started
                // action 'Reboot' on protocol adapter ...".
                var actionText = invocation.Action.Id switch
                {
                    "SearchNewDevices" => "search new devices on",
                    "BulkImportDevices" => "bulk importing devices to",
                    "CheckDevicesConnectivity" => "checking device connectivity on",
                    "DiscoverDevices" => "discover devices on",
                    _ => " action '" + (invocation.Action.Name ?? invocation.Action.Id) + "' on"
                };

                // The instance clause is appended only when ProtocolInstanceId is not null, empty
                // or whitespace.
                var instanceRelated = string.IsNullOrWhiteSpace(invocation.ProtocolInstanceId) ? string.Empty : $" and instance '{invocation.ProtocolInstanceId}'";

                description = $"Started {actionText} protocol adapter '{pa.Name}', protocol '{protocolName}'{instanceRelated}";
                break;
        }

        // Protocol action events carry no new or old values; everything is in the description.
        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            auditAction,
            description);

        var target = new AuditTarget(pa.Id, AuditTargetType.ProtocolAdapter);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Protocol instance renamed log
    /// </summary>
    public void ProtocolInstanceRenamed(int id, string newValue, string oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // This matches the adapter rename, except that the target type is ProtocolInstance.
        var auditLogEvent = CreateLogEvent(
            AuditSource.Administration,
            AuditAction.ProtocolInstanceRename,
            $"Renamed protocol instance from '{oldValue}' to '{newValue}'",
            newValue,
            oldValue);

        var target = new AuditTarget(id, AuditTargetType.ProtocolInstance);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Network inventory search started log
    /// </summary>
    public void NetworkInventorySearchStarted(int reportId, string reportName)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Only the report name goes into the text. The report itself is linked through the target.
        var auditLogEvent = CreateLogEvent(
            AuditSource.NetworkInventory,
            AuditAction.NetworkInventorySearch,
            $"Started a network search for report '{reportName}'");

        var target = new AuditTarget(reportId, AuditTargetType.NetworkInventoryReport);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Network inventory report created log
    /// </summary>
    public void NetworkInventoryReportCreated(int id, InventoryReport report)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The whole report is stored as newValue, and the id argument becomes the target.
        var auditLogEvent = CreateLogEvent(
            AuditSource.NetworkInventory,
            AuditAction.NetworkInventoryReportCreate,
            $"Created network inventory report '{report.Name}'",
            newValue: report);

        var target = new AuditTarget(id, AuditTargetType.NetworkInventoryReport);

        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Network inventory report updated log
    /// </summary>
    public void NetworkInventoryReportUpdated(int id, InventoryReport newValue, InventoryReport oldValue)
    {
        // The label here is fixed text, unlike the saved search update, which builds its label
        // from the search type.
        LogEntityUpdate(AuditSource.NetworkInventory,
            AuditAction.NetworkInventoryReportUpdate,
            "network inventory report",
            newValue,
            oldValue,
            x => x.Name,
            () => new List<AuditTarget> { new (id, AuditTargetType.NetworkInventoryReport) });
    }

    /// <summary>
    /// Network inventory report deleted log
    /// </summary>
    public void NetworkInventoryReportDeleted(int id, InventoryReport report)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The deleted report is kept as oldValue, so its last state stays in the entry.
        var auditLogEvent = CreateLogEvent(
            AuditSource.NetworkInventory,
            AuditAction.NetworkInventoryReportDelete,
            $"Deleted network inventory report '{report.Name}'",
            oldValue: report);

        var target = new AuditTarget(id, AuditTargetType.NetworkInventoryReport);
        AuditLogProcessorService.LogEvent(auditLogEvent, target);
    }

    /// <summary>
    /// Network inventory exported log
    /// </summary>
    public void NetworkInventoryExported(DocType docType, bool summary, int? reportId = null, string? reportName = null)
    {
        if (!ShouldLog())
        {
            return;
        }

        // docType is written through its string form. For example, summary false, reportId 7 and
        // reportName "Lab" give "Exported {docType} of inventory devices of report 'Lab'". Without
        // a reportId, the message ends in a trailing space.
        var description = $"Exported {docType} of inventory {(summary ? "summary" : "devices")} " +
                          $"{(reportId.HasValue ? $"of report '{reportName}'" : string.Empty)}";

        var auditLogEvent = CreateLogEvent(
            AuditSource.NetworkInventory,
            AuditAction.NetworkInventoryExport,
            description);

        // Without a reportId, an empty target array is passed, so the export is not linked to any
        // report.
        var targets = reportId.HasValue
            ? new[] { new AuditTarget(reportId.Value, AuditTargetType.NetworkInventoryReport) }
            : Array.Empty<AuditTarget>();

        AuditLogProcessorService.LogEvent(auditLogEvent, targets);
    }

    /// <summary>
    /// Network inventory device updated log
    /// </summary>
    public void NetworkInventoryDeviceUpdated(List<InventoryDevice> newValues, List<InventoryDevice> oldValues)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The two lists are paired by index, and newValues drives the loop. With three new and two
        // old entries, the third edit is logged with a null old value, and extra old entries are
        // ignored.
        for (var i = 0; i < newValues.Count; i++)
        {
            var newValue = newValues[i];
            var oldValue = oldValues.Count > i ? oldValues[i] : null;
            // MacAddress is used only when DeviceName is null. An empty name is kept as it is.
            var description = $"Edited inventory device {newValue.DeviceName ?? newValue.MacAddress}";

            var auditLogEvent = CreateLogEvent(
                AuditSource.NetworkInventory,
                AuditAction.NetworkInventoryDeviceUpdate,
                description,
                newValue,
                oldValue);

            // Each edited device gets its own event, linked only to that device's Id.
            var targets = new[] { new AuditTarget(newValue.Id, AuditTargetType.NetworkInventoryDevice) };
            AuditLogProcessorService.LogEvent(auditLogEvent, targets);
        }
    }

    /// <summary>
    /// Network inventory device deleted log
    /// </summary>
    public void NetworkInventoryDeviceDeleted(List<InventoryDevice> devices)
    {
        if (!ShouldLog())
        {
            return;
        }

        foreach (var device in devices)
        {
            // The same null fallback to MacAddress applies here. An empty list writes nothing.
            var description = $"Removed inventory device {device.DeviceName ?? device.MacAddress}";

            var auditLogEvent = CreateLogEvent(
                AuditSource.NetworkInventory,
                AuditAction.NetworkInventoryDeviceDelete,
                description,
                oldValue: device);

            // Only the device is targeted, with its last state stored as oldValue.
            var targets = new[] { new AuditTarget(device.Id, AuditTargetType.NetworkInventoryDevice) };
            AuditLogProcessorService.LogEvent(auditLogEvent, targets);
        }
    }

    /// <summary>
    /// Network inventory report device delete log
    /// </summary>
    public void NetworkInventoryReportDeviceDeleted(InventoryReport report, List<InventoryDevice> devices)
    {
        if (!ShouldLog())
        {
            return;
        }

        foreach (var device in devices)
        {
            // This is worded as hiding the device from the named report, not as removing it.
            var description = $"Hid inventory device {device.DeviceName ?? device.MacAddress} from report '{report.Name}'";
            var auditLogEvent = CreateLogEvent(
                AuditSource.NetworkInventory,
                AuditAction.NetworkInventoryDeviceDeleteFromReport,
                description,
                oldValue: device);

            // Two targets link the entry to both the device and the report, so it can be found
            // from either.
            var targets = new[]
            {
                new AuditTarget(device.Id, AuditTargetType.NetworkInventoryDevice),
                new AuditTarget(report.Id, AuditTargetType.NetworkInventoryReport)
            };

            AuditLogProcessorService.LogEvent(auditLogEvent, targets);
        }
    }
}
