/*
 * Wraps the list of device profile representations sent in a management message; its log form
 * shows only the count.
 */
using System.Collections.Generic;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class DeviceProfile
    {
        public List<ProfileRepresentation> Profiles { get; set; } = new();

        public override string ToString()
        {
            return $"{nameof(DeviceProfile)} #Profiles:{Profiles.Count}";
        }
    }
}
