/*
 * Database entity that groups browser input actions under a name for one device type; MaxLength
 * caps the name at 100 characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class ActionProfile : IDatabaseEntity
    {
        public int Id { get; set; }

        public int DeviceTypeId { get; set; }

        [MaxLength(100)]
        public string Name { get; set; }

        public List<BrowserInputAction> Actions { get; set; }
    }
}
