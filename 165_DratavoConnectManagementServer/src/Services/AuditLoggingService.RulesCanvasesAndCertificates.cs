using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.GroupMappings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Provides functionality for logging auditable events.
    /// </summary>
    public partial class AuditLoggingService : IAuditLoggingService
    {
        /// <summary>
        /// Logs a rule update/rename event.
        /// </summary>
        /// <param name="ruleId">The rule that was modified/renamed.</param>
        /// <param name="newValue">The rule values after the event.</param>
        /// <param name="oldValue">The rule values before the event.</param>
        /// <param name="isRename">True if the event is for a rule rename; else false.</param>
        public void RuleUpdated(int ruleId, Rule newValue, Rule oldValue, bool isRename = false)
        {
            // Every method checks ShouldLog first so no title, values or targets are built when
            // audit logging is off.
            if (!ShouldLog())
            {
                return;
            }

            // The title uses the new rule's type and name, so for a rename the old name is only
            // recoverable from oldValue.
            var rule = TranslateRuleType(newValue.RuleType);
            // Both renames and edits are recorded under RuleEdited; only the title wording
            // distinguishes them.
            var action = isRename ? "Renamed" : "Edited";

            var auditEvent = CreateLogEvent(
                AuditSource.Rules,
                AuditAction.RuleUpdate,
                $"{action} {rule} '{newValue.Name}'",
                newValue: newValue,
                oldValue: oldValue);

            var target = new AuditTarget(ruleId, AuditTargetType.Rule);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs a rule delete event.
        /// </summary>
        /// <param name="rules">The rules that were deleted.</param>
        public void RulesDeleted(IList<Rule> rules)
        {
            if (!ShouldLog())
            {
                return;
            }

            // One entry per deleted rule, each with its own target, so an empty list writes
            // nothing.
            foreach (var rule in rules)
            {
                var ruleType = TranslateRuleType(rule.RuleType);

                var auditEvent = CreateLogEvent(
                    AuditSource.Rules,
                    AuditAction.RuleDelete,
                    $"Deleted {ruleType} '{rule.Name}'",
                    oldValue: rule);

                var target = new AuditTarget(rule.Id, AuditTargetType.Rule);

                AuditLogProcessorService.LogEvent(auditEvent, target);
            }
        }

        /// <summary>
        /// Logs a rule active/inactive toggled event.
        /// </summary>
        /// <param name="ruleId">The rule that was toggled.</param>
        /// <param name="rule">The state of the rule after the event.</param>
        /// <param name="isActive">True if the rule is active; else false.</param>
        public void RuleActiveToggled(int ruleId, Rule rule, bool isActive)
        {
            if (!ShouldLog())
            {
                return;
            }

            // Only the post-toggle state is captured as newValue; no old value is recorded because
            // isActive already describes the change.
            var ruleType = TranslateRuleType(rule.RuleType);
            var action = isActive
                ? "Enabled"
                : "Disabled";

            var auditEvent = CreateLogEvent(
                AuditSource.Rules,
                AuditAction.RuleActiveToggle,
                $"{action} {ruleType} '{rule.Name}'",
                newValue: rule);

            var target = new AuditTarget(ruleId, AuditTargetType.Rule);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs a canvas create event.
        /// </summary>
        /// <param name="canvasId">The canvas that was created.</param>
        /// <param name="canvas">The canvas values after the event.</param>
        /// <param name="deviceTypeName">The name of device specific Raster Map's Device Type</param>
        /// <param name="importFromFile">True if the Raster Map has been created from Raster Map Editor</param>
        public void CanvasCreated(int canvasId, Canvas canvas, string deviceTypeName = null, bool importFromFile = false)
        {
            if (!ShouldLog())
            {
                return;
            }

            var action = importFromFile
                ? "Imported"
                : "Created";
            var title = $"{action} {canvas.CanvasType} '{canvas.Name}'";

            // Unlike the update and delete paths, creation decides on the suffix from the supplied
            // name rather than from canvas.DeviceTypeId, so omitting deviceTypeName drops the
            // suffix even for a device specific canvas.
            if (!string.IsNullOrEmpty(deviceTypeName))
            {
                title += $" of device type '{deviceTypeName}'";
            }

            // Only Map canvases go to the Maps source; every other canvas type is filed under
            // Dashboards.
            var auditSource = canvas.CanvasType == CanvasType.Map ? AuditSource.VisualBoard : AuditSource.Dashboard;

            var auditEvent = CreateLogEvent(
                auditSource,
                AuditAction.CanvasCreate,
                title,
                newValue: canvas);

            var target = new AuditTarget(canvasId, AuditTargetType.Canvas);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs a canvas update event.
        /// </summary>
        /// <param name="canvasId">The canvas id</param>
        /// <param name="newValue">The canvas new values after the event.</param>
        /// <param name="oldValue">The canvas old values before the event.</param>
        /// <param name="deviceTypeName">The name of device specific Raster Map's Device Type</param>
        public void CanvasUpdated(int canvasId, Canvas newValue, Canvas oldValue, string deviceTypeName)
        {
            if (!ShouldLog())
            {
                return;
            }

            string title;

            // Visibility changes take precedence over renames and edits: if Hidden flipped, the
            // title reports only hide/show even when the name also changed in the same update.
            if (newValue.Hidden != oldValue.Hidden)
            {
                var action = newValue.Hidden ? "Hid" : "Showed";
                title = $"{action} {newValue.CanvasType} '{newValue.Name}'";

                // The device type suffix depends on DeviceTypeId of the new value, not on
                // deviceTypeName, so a null or empty name still yields a suffix such as "of device
                // type ''".
                if (newValue.DeviceTypeId != null)
                {
                    title += $" of device type '{deviceTypeName}'";
                }
            }
            else if (newValue.Name != oldValue.Name)
            {
                title = $"Renamed {newValue.CanvasType} '{oldValue.Name}' to '{newValue.Name}'";
            }
            else
            {
                title = $"Edited {newValue.CanvasType} '{newValue.Name}'";

                if (newValue.DeviceTypeId != null)
                {
                    title += $" of device type '{deviceTypeName}'";
                }
            }

            // The source follows the new canvas type, so a type change would be filed under the
            // new type's source.
            var auditSource = newValue.CanvasType == CanvasType.Map ? AuditSource.VisualBoard : AuditSource.Dashboard;

            var auditEvent = CreateLogEvent(
                auditSource,
                AuditAction.CanvasUpdate,
                title,
                newValue: newValue,
                oldValue: oldValue);

            AuditLogProcessorService.LogEvent(auditEvent, new List<AuditTarget>
            {
                new(canvasId, AuditTargetType.Canvas)
            });
        }

        /// <summary>
        /// Logs a canvas delete event.
        /// </summary>
        /// <param name="canvasId">The canvas that was deleted.</param>
        /// <param name="canvas">The canvas values before the event.</param>
        /// <param name="deviceTypeName">The name of device specific Raster Map's Device Type</param>
        public void CanvasDeleted(int canvasId, Canvas canvas, string deviceTypeName)
        {
            if (!ShouldLog())
            {
                return;
            }

            var auditSource = canvas.CanvasType == CanvasType.Map ? AuditSource.VisualBoard : AuditSource.Dashboard;
            var title = $"Deleted {canvas.CanvasType} '{canvas.Name}'";

            // The suffix follows DeviceTypeId, matching CanvasUpdated; the supplied deviceTypeName
            // is used only when an id is present.
            if (canvas.DeviceTypeId != null)
            {
                title += $" of device type '{deviceTypeName}'";
            }

            var auditEvent = CreateLogEvent(
                auditSource,
                AuditAction.CanvasDelete,
                title,
                oldValue: canvas);

            var target = new AuditTarget(canvasId, AuditTargetType.Canvas);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs a group mapping create event, multiple map creation, or obj creation.
        /// </summary>
        /// <param name="groupMappingsContainer">The group mappings created.</param>
        public void GroupMappingsCreated(List<CreateMultipleGroupMappingsPack> groupMappingsContainer)
        {
            if (!ShouldLog())
            {
                return;
            }

            // A null container is treated as "nothing created" and produces no entries; callers of
            // the other batch methods get no such guard, so a null list there throws in the
            // foreach.
            if (groupMappingsContainer == null)
            {
                return;
            }

            foreach (var groupMapping in groupMappingsContainer)
            {
                var entity = groupMapping.GroupMapping;
                var targetGroupName = groupMapping.TargetGroupName;
                var deviceTypes = groupMapping.DeviceTypes;

                var auditEvent = CreateLogEvent(
                    AuditSource.Administration,
                    AuditAction.GroupMappingCreate,
                $"Created automatic group mapping '{entity.Name}' for target group '{targetGroupName}'",
                newValue: entity);

                var targets = new List<AuditTarget>{
                    new(entity.Id, AuditTargetType.GroupMapping),
                    new(entity.TargetGroupId, AuditTargetType.Group)
                };
                // Device types are optional here; a null or empty list leaves just the map and
                // target group as targets.
                if (deviceTypes != null && deviceTypes.Count > 0)
                {
                    targets.AddRange(deviceTypes.Select(x => new AuditTarget(x.Id, AuditTargetType.DeviceType)));
                }

                AuditLogProcessorService.LogEvent(auditEvent, targets);
            }
        }

        /// <summary>
        /// Logs a group mapping update event.
        /// </summary>
        /// <param name="mapId">The group mapping that was modified.</param>
        /// <param name="newValue">The group mapping values after the event.</param>
        /// <param name="oldValue">The group mapping values before the event.</param>
        /// <param name="deviceTypes">The deviceTypes mapped to the group mapping.</param>
        /// <param name="targetGroupName">The target group name.</param>
        public void GroupMappingUpdated(int mapId, PropertyBasedGroupMaping newValue, PropertyBasedGroupMaping oldValue, IList<DeviceType> deviceTypes, string targetGroupName)
        {
            // The shared update helper builds the title from the entity label and the name
            // selector; the trailing text is appended to that title.
            LogEntityUpdate
            (
                AuditSource.Administration,
                    AuditAction.GroupMappingUpdate,
                    "automatic group mapping",
                    newValue,
                    oldValue,
                    x => x.Name,
                    () =>
                    {
                        // The update entry targets the map and its device types but not the target
                        // group, which is only named in the title suffix.
                        var targets = new List<AuditTarget>
                        {
                            new(mapId, AuditTargetType.GroupMapping)
                        };
                        // deviceTypes is dereferenced without a null check, so callers must pass
                        // an empty list rather than null when no device types are mapped.
                        if (deviceTypes.Count > 0)
                        {
                            targets.AddRange(deviceTypes.Select(x => new AuditTarget(x.Id, AuditTargetType.DeviceType)));
                        }
                        return targets;
                    },
                    $"for target group '{targetGroupName}'"
            );
        }

        /// <summary>
        /// Logs a group mapping delete event.
        /// </summary>
        /// <param name="groupMappings">The group mapping that was deleted.</param>
        public void GroupMappingsDeleted(IList<PropertyBasedGroupMaping> groupMappings)
        {
            if (!ShouldLog())
            {
                return;
            }

            // One entry per deleted mapping, targeting both the map and its target group so the
            // entry can be found from either side.
            foreach (var groupMapping in groupMappings)
            {
                var auditEvent = CreateLogEvent(
                    AuditSource.Administration,
                    AuditAction.GroupMappingDelete,
                $"Deleted automatic group mapping '{groupMapping.Name}'",
                    oldValue: groupMapping);

                var targets = new List<AuditTarget>
                {
                    new(groupMapping.Id, AuditTargetType.GroupMapping),
                    new(groupMapping.TargetGroupId, AuditTargetType.Group)
                };

                AuditLogProcessorService.LogEvent(auditEvent, targets);
            }
        }

        /// <summary>
        /// Logs a group mapping active/inactive toggled event.
        /// </summary>
        /// <param name="groupMappings">The group mappings that were toggled.</param>
        /// <param name="isActive">True if the group mapping is active; else false.</param>
        public void GroupMappingsActiveToggled(IList<PropertyBasedGroupMaping> groupMappings, bool isActive)
        {
            if (!ShouldLog())
            {
                return;
            }

            var action = isActive
                ? "Enabled"
                : "Disabled";

            foreach (var groupMapping in groupMappings)
            {
                // No before or after values are attached; the title and targets alone describe the
                // toggle.
                var auditEvent = CreateLogEvent(
                    AuditSource.Administration,
                    AuditAction.GroupMappingActiveToggle,
                    $"{action} automatic group mapping '{groupMapping.Name}'");

                var targets = new List<AuditTarget>
                {
                    new(groupMapping.Id, AuditTargetType.GroupMapping),
                    new(groupMapping.TargetGroupId, AuditTargetType.Group)
                };

                AuditLogProcessorService.LogEvent(auditEvent, targets);
            }
        }

        /// <summary>
        /// Logs a deviceType active/inactive toggled event.
        /// </summary>
        /// <param name="deviceTypes">The device types that were toggled.</param>
        /// <param name="isActive">True if the device type is active; else false.</param>
        public void DeviceTypesActiveToggled(IList<DeviceType> deviceTypes, bool isActive)
        {
            if (!ShouldLog())
            {
                return;
            }

            var action = isActive
                ? "Activated"
                : "Deactivated";
            // All device types share a single entry; the title lists every name, e.g. "Deactivated
            // the following device types: A, B".
            var deviceTypeNames = string.Join(", ", deviceTypes.Select(x => x.Name));

            var auditEvent = CreateLogEvent(
                AuditSource.Administration,
                AuditAction.DeviceTypeActiveToggle,
                $"{action} the following device types: {deviceTypeNames}");

            // The targets are a lazily evaluated sequence over deviceTypes, so it is enumerated
            // again when the processor reads it; the list should not change in between.
            var targets = deviceTypes.Select(x => new AuditTarget(x.Id, AuditTargetType.DeviceType));

            AuditLogProcessorService.LogEvent(auditEvent, targets);
        }

        /// <summary>
        /// Logs when Device Types Definitions have been imported.
        /// </summary>
        public void DeviceTypeDefinitionImported()
        {
            if (!ShouldLog())
            {
                return;
            }

            // No target or values are attached, so this entry records only that an import
            // happened.
            var auditEvent = CreateLogEvent(
                AuditSource.Administration,
                AuditAction.DeviceTypeDefinitionImported,
                "Imported Device Type Definitions");

            AuditLogProcessorService.LogEvent(auditEvent);
        }

        /// <summary>
        /// Logs when a new root certificate has been generated.
        /// </summary>
        /// <param name="rootCertId">The id of the new root cert.</param>
        /// <param name="root">The new root cert.</param>
        public void SystemRootCertificateGenerated(int rootCertId, ConnectCertificate root)
        {
            if (!ShouldLog())
            {
                return;
            }

            // All certificate and CA template events are filed under the GroupMappings source;
            // only the action distinguishes them from mapping events.
            var auditEvent = CreateLogEvent(
                AuditSource.Administration,
                AuditAction.SystemRootCertificateGenerate,
                $"Generated new system root certificate '{root.FileName}'",
                newValue: root);

            var target = new AuditTarget(rootCertId, AuditTargetType.ConnectCert);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs when a new system root certificate has been imported.
        /// </summary>
        /// <param name="rootCertId">The id of the new root cert.</param>
        /// <param name="root">The new root cert.</param>
        public void SystemRootCertificateImported(int rootCertId, ConnectCertificate root)
        {
            if (!ShouldLog())
            {
                return;
            }

            var auditEvent = CreateLogEvent(
                AuditSource.Administration,
                AuditAction.SystemRootCertificateImport,
                $"Imported new system root certificate '{root.FileName}'",
                newValue: root);

            var target = new AuditTarget(rootCertId, AuditTargetType.ConnectCert);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs when component certificates have been updated.
        /// </summary>
        /// <param name="rootCertId">The id of the root cert.</param>
        /// <param name="root">The root cert.</param>
        public void SystemComponentsCertificateUpdated(int rootCertId, ConnectCertificate root)
        {
            if (!ShouldLog())
            {
                return;
            }

            // Update and deploy both target the root certificate, since component certificates are
            // identified only through their root.
            var auditEvent = CreateLogEvent(
                AuditSource.Administration,
                AuditAction.SystemComponentsCertificateUpdate,
                $"Updated component certificates of root cert '{root.FileName}'",
                newValue: root);

            var target = new AuditTarget(rootCertId, AuditTargetType.ConnectCert);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs when component certificates have been deployed.
        /// </summary>
        /// <param name="rootCertId">The id of the root cert.</param>
        /// <param name="root">The root cert.</param>
        public void SystemComponentsCertificateDeployed(int rootCertId, ConnectCertificate root)
        {
            if (!ShouldLog())
            {
                return;
            }

            var auditEvent = CreateLogEvent(
                AuditSource.Administration,
                AuditAction.SystemComponentsCertificateDeploy,
                $"Deployed component certificates of root cert '{root.FileName}'",
                newValue: root);

            var target = new AuditTarget(rootCertId, AuditTargetType.ConnectCert);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs when system root cert activation has been triggered on a root cert.
        /// </summary>
        /// <param name="rootCertId">The id of the root cert.</param>
        /// <param name="root">The root cert.</param>
        public void SystemRootCertificateTriggeredActivation(int rootCertId, ConnectCertificate root)
        {
            if (!ShouldLog())
            {
                return;
            }

            var auditEvent = CreateLogEvent(
                AuditSource.Administration,
                AuditAction.SystemRootCertificateActivate,
                $"Triggered system root certificate activation for root cert '{root.FileName}'",
                newValue: root);

            var target = new AuditTarget(rootCertId, AuditTargetType.ConnectCert);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }

        /// <summary>
        /// Logs when a rootCert was deleted.
        /// </summary>
        /// <param name="deletedRootCerts">The root certs that were deleted.</param>
        public void SystemRootCertificatesDeleted(IEnumerable<ConnectCertificate> deletedRootCerts)
        {
            if (!ShouldLog())
            {
                return;
            }

            // One entry per deleted root certificate, each targeting the certificate's own Id
            // rather than an id passed in by the caller.
            foreach (var rootCert in deletedRootCerts)
            {
                // The title states that derived component certificates went with the root, because
                // no separate entries are written for them.
                var auditEvent = CreateLogEvent(
                    AuditSource.Administration,
                    AuditAction.SystemRootCertificateDelete,
                    $"Deleted system root certificate '{rootCert.FileName}' and all derived component certificates",
                    oldValue: rootCert);

                var target = new AuditTarget(rootCert.Id, AuditTargetType.ConnectCert);

                AuditLogProcessorService.LogEvent(auditEvent, target);
            }
        }

        /// <summary>
        /// Logs when a new CA template has been created
        /// </summary>
        /// <param name="caTemplateId">The id of the new CA template</param>
        /// <param name="caTemplate">The new CA template</param>
        public void CATemplateCreated(int caTemplateId, CertificateAuthorityTemplate caTemplate)
        {
            if (!ShouldLog())
            {
                return;
            }

            var auditEvent = CreateLogEvent(
                    AuditSource.Administration,
                    AuditAction.CaCertTemplateCreate,
                    $"Created CA certificate template '{caTemplate.Name}'",
                    newValue: caTemplate);

            var target = new AuditTarget(caTemplateId, AuditTargetType.CaCertTemplate);

            AuditLogProcessorService.LogEvent(auditEvent, target);
        }


        /// <summary>
        /// Logs when a CA template was updated.
        /// </summary>
        /// <param name="caTemplateId">The CA template being updated.</param>
        /// <param name="newValue">The new CA template values.</param>
        /// <param name="oldValue">The old CA template values.</param>
        public void CATemplateUpdated(int caTemplateId, CertificateAuthorityTemplate newValue, CertificateAuthorityTemplate oldValue)
        {
            // The target list is built only through the callback, so it is produced only if the
            // shared helper decides to log.
            LogEntityUpdate
            (
                AuditSource.Administration,
                AuditAction.CaCertTemplateUpdate,
                "CA certificate template",
                newValue,
                oldValue,
                x => x.Name,
                () => new List<AuditTarget>()
                {
                    new(caTemplateId, AuditTargetType.CaCertTemplate)
                }
            );
        }


        /// <summary>
        /// Logs when a CA template was deleted.
        /// </summary>
        /// <param name="caTemplates">The CA templates that were deleted.</param>
        public void CATemplatesDeleted(IEnumerable<CertificateAuthorityTemplate> caTemplates)
        {
            if (!ShouldLog())
            {
                return;
            }

            // One entry per deleted template; an empty sequence writes nothing.
            foreach (var caTemplate in caTemplates)
            {
                var auditEvent = CreateLogEvent(
                    AuditSource.Administration,
                    AuditAction.CaCertTemplateDelete,
                    $"Deleted CA certificate template '{caTemplate.Name}'",
                    oldValue: caTemplate);

                var target = new AuditTarget(caTemplate.Id, AuditTargetType.CaCertTemplate);

                AuditLogProcessorService.LogEvent(auditEvent, target);
            }
        }
    }
}
