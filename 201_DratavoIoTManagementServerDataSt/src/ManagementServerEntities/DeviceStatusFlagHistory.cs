/*
 * Records one change to a device's status or compliance flag, with its time and the optional rule,
 * user and comment that go with it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class DeviceStatusFlagHistory : IDatabaseEntity
    {
        public int              Id                  { get; set; }
        
        public DateTimeOffset   EditDate            { get; set; }

        /// <summary>
        /// Status and ComplianceStatus are both nullable, so one row can carry either flag, both,
        /// or neither.
        /// </summary>
        public DeviceStatus?    Status              { get; set; }
        
        public int              DeviceId            { get; set; }
        
        /// <summary>
        /// RuleId and UserId are optional; only UserId has a navigation here (User).
        /// </summary>
        public int?             RuleId              { get; set; }
        
        public int?             UserId              { get; set; }
        public string           Comment             { get; set; }
        public ComplianceStatus? ComplianceStatus   { get; set; }

        public virtual SecurityUser User            { get; set; }
    }
}
