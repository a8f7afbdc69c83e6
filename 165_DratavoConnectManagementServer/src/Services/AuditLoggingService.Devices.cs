/*
 * Turns device, group, note, certificate, incident and rule operations into audit events for the
 * AuditLoggingService partial class. Most methods first ask ShouldLog and stop if it returns
 * false. They then build an AuditLogEvent with CreateLogEvent from a source, an action, a readable
 * message and optional value objects, gather AuditTarget entries, and pass both to
 * AuditLogProcessorService.LogEvent. The two update methods instead delegate to LogEntityUpdate
 * with a name selector and a target factory. Batch methods either emit one event per item or one
 * event carrying many targets.
 */
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services
{
    public partial class AuditLoggingService : IAuditLoggingService
    {
        /// <summary>
        /// Logs one event for a certificate issued to a device. The renewed flag only changes the
        /// message verb. Its targets are the device, the certificate, and then each template id
        /// that has a value.
        /// </summary>
        public void DevicesGenerateCertificate(int deviceId, string deviceName, int certificateId,
            int? certTemplateId, int? caTemplateId, bool renewed, int? userId = null)
        {
            // When ShouldLog returns false for this userId, nothing is created or sent.
            if (!ShouldLog(userId)) return;

            // Example: renewed true, deviceName "Pump1" gives "Renewed a certificate for device
            // 'Pump1'".
            string action = renewed ? "Renewed" : "Generated";
            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceGenerateCertificate, $"{action} a certificate for device '{deviceName}'", null, null, userId);

            // Device and certificate targets are always present, so with both template ids null
            // the event carries exactly two targets.
            var targets = new List<AuditTarget>(3)
            {
                new(deviceId, AuditTargetType.Device),  // For homepage audit logging records of this device.
                new(certificateId, AuditTargetType.Cert)
            };

            // The CA template target is added before the certificate template target, so when both
            // ids are set the list order is device, cert, CA template, cert template.
            if (caTemplateId.HasValue)
                targets.Add(new AuditTarget(caTemplateId.Value, AuditTargetType.CaCertTemplate));

            if (certTemplateId.HasValue)
                targets.Add(new AuditTarget(certTemplateId.Value, AuditTargetType.CertTemplate));

            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// Builds the same target list as DevicesGenerateCertificate but records the deploy action,
        /// and its message has no renewed variant.
        /// </summary>
        public void DeviceDeployCertificate(int deviceId, string deviceName, int certificateId, int? certTemplateId, int? caTemplateId, int? userId = null)
        {
            if (!ShouldLog(userId)) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceDeployCertificate, $"Performed certificate deployment for device '{deviceName}'", null, null, userId);
           
            var targets = new List<AuditTarget>
            {
                new(deviceId, AuditTargetType.Device), // For homepage audit logging records of this device.
                new(certificateId, AuditTargetType.Cert)
            };

            if (caTemplateId.HasValue)
                targets.Add(new AuditTarget(caTemplateId.Value, AuditTargetType.CaCertTemplate));

            if (certTemplateId.HasValue)
                targets.Add(new AuditTarget(certTemplateId.Value, AuditTargetType.CertTemplate));

            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// Sends a separate event for each device rather than one shared event. Each event has a
        /// single device target and passes userId through to CreateLogEvent.
        /// </summary>
        public void DevicesDeployRootCertificate(IEnumerable<IDevice> devices, int? userId = null)
        {
            if (!ShouldLog(userId)) return;

            // An empty sequence logs nothing, even when ShouldLog allows logging.
            foreach (IDevice device in devices)
            {
                AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceGenerateCertificate, $"Performed root certificate deployment for device '{device.Name}'", null, null, userId);
                var target = new AuditTarget[] { new(device.Id, AuditTargetType.Device) };

                AuditLogProcessorService.LogEvent(@event, target);
            }
        }

        /// <summary>
        /// Produces one event for all affected devices. The names go only into the message, and the
        /// ids become the targets.
        /// </summary>
        public void DeviceDeleteCertificate(IList<int> deviceIds, IList<string> deviceNames)
        {
            if (!ShouldLog()) return;

            // Example: names ["A", "B"] give "Deleted a certificate of the following devices: A,
            // B".
            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceDeleteCertificate, $"Deleted a certificate of the following devices: {string.Join(", ", deviceNames)}");
            // The Select runs lazily, so the AuditTarget objects are built only when LogEvent
            // enumerates the sequence.
            IEnumerable<AuditTarget> targets = deviceIds.Select(x => new AuditTarget(x, AuditTargetType.Device));

            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// Sends one event per device. The verb depends on device.Approved, so a device that was
        /// never approved is recorded as rejected rather than unenrolled.
        /// </summary>
        public void DevicesUnenroll(IList<IDevice> devices)
        {
            if (!ShouldLog()) return;

            foreach (IDevice device in devices)
            {
                string verb = device.Approved ? "Unenrolled" : "Rejected";
                AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceUnenroll, $"{verb} device '{device.Name}'");
                AuditTarget[] target = [new(device.Id, AuditTargetType.Device)];


                AuditLogProcessorService.LogEvent(@event, target);
            }
        }

        /// <summary>
        /// There is no ShouldLog call here. The name selector and target factory go to
        /// LogEntityUpdate, and the single device target list is built only if that method invokes
        /// the lambda.
        /// </summary>
        public void DeviceUpdate(int deviceId, string deviceName, DeviceUpdateInfo newValue, DeviceUpdateInfo oldValue)
        {
            LogEntityUpdate(AuditSource.Devices, AuditAction.DeviceUpdate, "device and description", newValue, oldValue,
                x => x.Name,
                () => new List<AuditTarget> { new(deviceId, AuditTargetType.Device) }
            );
        }

        /// <summary>
        /// Records a request to control a device remotely through a protocol adapter. The device
        /// and the adapter are both targets, so the event can be found from either one.
        /// </summary>
        public void DeviceRemoteControlAction(IDevice device, ProtocolAdapter pa)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceRemoteControlAction, $"Requested remote control of device '{device.Name}' on protocol adapter '{pa.Name}'");
            AuditTarget[] targets = [
                new(device.Id, AuditTargetType.Device),                 // For homepage audit logging records of this device.
                new(pa.Id, AuditTargetType.ProtocolAdapter)
            ];

            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// Produces a single event for the whole batch under the NewDevices source. The message
        /// counts the ids rather than naming the devices.
        /// </summary>
        public void DevicesEnrolled(IReadOnlyList<int> deviceIds)
        {
            if (!ShouldLog()) return;

            // The plural suffix appears only for counts above one. Counts of 2 or 3 give
            // "devices", while counts of 1 and 0 both give "device".
            string s = deviceIds.Count > 1 ? "s" : string.Empty;
            AuditLogEvent @event = CreateLogEvent(AuditSource.NewDevices, AuditAction.DevicesEnroll, $"Approved {deviceIds.Count} new device{s}");

            IEnumerable<AuditTarget> targets = deviceIds.Select(x => new AuditTarget(x, AuditTargetType.Device));
            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// Sends one event per device under the NewDevices source. Each removed device object goes
        /// in the fifth CreateLogEvent slot, the one the update methods fill with the old value.
        /// </summary>
        public void DevicesHardDeleted(IReadOnlyList<IDevice> devices)
        {
            if (!ShouldLog()) return;

            foreach (IDevice device in devices)
            {
                AuditLogEvent @event = CreateLogEvent(AuditSource.NewDevices, AuditAction.DeviceHardDelete, $"Deleted device '{device.Name}'", null, device);
                AuditTarget[] targets = [new(device.Id, AuditTargetType.Device)];

                AuditLogProcessorService.LogEvent(@event, targets);
            }
        }

        /// <summary>
        /// Records one group action covering every affected device. Device targets come first, and
        /// the group target is appended last.
        /// </summary>
        public void GroupActionPerformed(IDeviceGroup group, IEnumerable<IDevice> devices)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceGroupAction, $"Performed an action on group '{group.GroupName}'");
            // Append adds the group target after the device sequence, so the group still gets a
            // target when devices is empty.
            IEnumerable<AuditTarget> targets = devices.Select(x => new AuditTarget(x.Id, AuditTargetType.Device)) // For homepage audit logging records of devices.
                .Append(new AuditTarget(group.Id, AuditTargetType.Group));                                         // For homepage audit logging records of this group.

            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// The created group goes in the fourth CreateLogEvent slot. The groupId is passed
        /// separately, so the target does not depend on the group object carrying an id.
        /// </summary>
        public void GroupCreated(int groupId, DeviceGroup group)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.GroupCreate, $"Created group '{group.GroupName}'", group);
            AuditTarget target = new(groupId, AuditTargetType.Group);
           
            AuditLogProcessorService.LogEvent(@event, [target]);
        }

        /// <summary>
        /// Mirrors DeviceUpdate but selects GroupName for LogEntityUpdate and supplies only the
        /// group target.
        /// </summary>
        public void GroupUpdated(int groupId, DeviceGroup newValue, DeviceGroup oldValue)
        {
            LogEntityUpdate(AuditSource.Devices, AuditAction.GroupUpdate, "group", newValue, oldValue,
                x => x.GroupName,
                () => [
                    // For homepage audit logging records of this group.
                    new AuditTarget(groupId, AuditTargetType.Group)
                ]
            );
        }

        /// <summary>
        /// Records one event for a group and, optionally, its descendants. Both the message and the
        /// targets change when child ids are given.
        /// </summary>
        public void GroupDeleted(int groupId, IDeviceGroup group, IList<int> childGroupIds = null)
        {
            if (!ShouldLog()) return;

            IEnumerable<AuditTarget> targets = new List<AuditTarget> { new(groupId, AuditTargetType.Group) };    // For homepage audit logging records of this group.

            string msg = $"Deleted group '{group.GroupName}'";
            // A null or empty childGroupIds list leaves a single target. Example: children [5, 6]
            // give "Deleted group 'A' and all sub groups" with targets groupId, 5 and 6.
            if (childGroupIds != null && childGroupIds.Count > 0)
            {
                msg += " and all sub groups";
                targets = targets.Concat(childGroupIds.Select(id => new AuditTarget(id, AuditTargetType.Group))); // For homepage audit logging records of the all deleted subgroups.
            }

            // The event is created only after msg is final, because the sub-group suffix is
            // decided above.
            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.GroupDelete, msg, null, group);

            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// The device target comes from note.DeviceId, and deviceName is used only in the message.
        /// </summary>
        public void DeviceNoteCreated(int noteId, DeviceNote note, string deviceName)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceNoteCreate, $"Created a note for device '{deviceName}'", null, note);
            AuditTarget noteTarget = new (noteId, AuditTargetType.DeviceNote),                  // For record of note created
                       deviceTarget = new(note.DeviceId, AuditTargetType.Device);               // For homepage audit logging records of the device note
           
            AuditLogProcessorService.LogEvent(@event, [noteTarget, deviceTarget]);
        }

        /// <summary>
        /// Both the new and the old note are passed, and the device target is taken from
        /// newValue.DeviceId.
        /// </summary>
        public void DeviceNoteUpdated(int noteId, DeviceNote newValue, DeviceNote oldValue, string deviceName)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceNoteUpdate, $"Updated a note for device '{deviceName}'", newValue, oldValue);
            AuditTarget noteTarget = new (noteId, AuditTargetType.DeviceNote),                  // For record of note updated
                        deviceTarget = new(newValue.DeviceId, AuditTargetType.Device);          // For homepage audit logging records of the device note

            AuditLogProcessorService.LogEvent(@event, [noteTarget, deviceTarget]);
        }

        /// <summary>
        /// The deleted note goes in the fifth slot, matching how the other delete methods pass the
        /// removed object.
        /// </summary>
        public void DeviceNoteDeleted(int noteId, DeviceNote note, string deviceName)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.DeviceNoteDelete, $"Deleted a note for device '{deviceName}'", null, note);
            AuditTarget noteTarget = new (noteId, AuditTargetType.DeviceNote),                  // For record of note deleted
                        deviceTarget = new(note.DeviceId, AuditTargetType.Device);              // For homepage audit logging records of the device note

            AuditLogProcessorService.LogEvent(@event, [noteTarget, deviceTarget]);
        }

        /// <summary>
        /// Follows the same pattern as the device note methods, but the owner target comes from
        /// note.GroupId with the GroupNote and Group target types.
        /// </summary>
        public void GroupNoteCreated(int noteId, GroupNote note, string groupName)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.GroupNoteCreate, $"Created a note for group '{groupName}'", null, note);
            AuditTarget noteTarget = new (noteId, AuditTargetType.GroupNote),                   // For record when note created
                        groupTarget = new(note.GroupId, AuditTargetType.Group);                 // For homepage audit logging records for the group note
            AuditLogProcessorService.LogEvent(@event, [noteTarget, groupTarget]);
        }

        /// <summary>
        /// The group target is taken from newValue.GroupId, as DeviceNoteUpdated does for devices.
        /// </summary>
        public void GroupNoteUpdated(int noteId, GroupNote newValue, GroupNote oldValue, string groupName)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.GroupNoteUpdate, $"Updated a note for group '{groupName}'", newValue, oldValue);
            AuditTarget noteTarget = new (noteId, AuditTargetType.GroupNote),                   // For record when note updated
                        groupTarget = new(newValue.GroupId, AuditTargetType.Group);             // For homepage audit logging records for the group note

            AuditLogProcessorService.LogEvent(@event, [noteTarget, groupTarget]);
        }

        /// <summary>
        /// Pairs the deleted note's id with its owning group, so the record can be found from
        /// either one.
        /// </summary>
        public void GroupNoteDeleted(int noteId, GroupNote note, string groupName)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.GroupNoteDelete, $"Deleted a note for group '{groupName}'", null, note);
            AuditTarget noteTarget = new (noteId, AuditTargetType.GroupNote),                   // For record of note deleted
                        groupTarget = new(note.GroupId, AuditTargetType.Group);                 // For homepage audit logging records for the group note

            AuditLogProcessorService.LogEvent(@event, [noteTarget, groupTarget]);
        }

        /// <summary>
        /// The targets come from ticket.DeviceIds, and deviceNames only feeds the message. The two
        /// lists are not checked against each other here.
        /// </summary>
        public void XsightTicketCreated(string ticketId, XsightIncident ticket, IEnumerable<string> deviceNames)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.XsightTicketCreate, $"Submitted a XSight incident for the following devices: {string.Join(", ", deviceNames)}", ticket);
            var targets = ticket.DeviceIds.Select(id => new AuditTarget(id, AuditTargetType.Device)); // For homepage audit logging records of device

            AuditLogProcessorService.LogEvent(@event, targets);
        }

        /// <summary>
        /// The status string goes in the fourth CreateLogEvent slot, and the event is logged with
        /// an empty target collection.
        /// </summary>
        public void XsightTicketStatusUpdated(string ticketId, string status)
        {
            if (!ShouldLog()) return;

            AuditLogEvent @event = CreateLogEvent(AuditSource.Devices, AuditAction.XsightTicketStatusUpdate, $"Set XSight incident '{ticketId}' status to '{status}'", status);

            // With no targets, this event is not linked to any device or group.
            AuditLogProcessorService.LogEvent(@event, []);
        }

        /// <summary>
        /// Uses the Rules source instead of Devices. The message wording comes from
        /// TranslateRuleType applied to rule.RuleType, followed by the rule name.
        /// </summary>
        public void RuleCreated(int ruleId, Rule rule)
        {
            if (!ShouldLog()) return;

            string type = TranslateRuleType(rule.RuleType);
            AuditLogEvent @event = CreateLogEvent(AuditSource.Rules, AuditAction.RuleCreate, $"Created {type} '{rule.Name}'", rule);
            var target = new AuditTarget(ruleId, AuditTargetType.Rule);                      // For homepage audit logging records for the Rule

            AuditLogProcessorService.LogEvent(@event, [target]);
        }
    }
}
