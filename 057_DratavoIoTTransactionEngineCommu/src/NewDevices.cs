/*
 * Batch of newly found devices; its log form shows only the count.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class NewDevices
    {
        public List<NewDevice> Devices { get; set; } = new List<NewDevice>();

        public override string ToString()
        {
            return $"{nameof(NewDevices)} #Devices:{Devices.Count}";
        }
    }
}
