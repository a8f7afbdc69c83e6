using System;

namespace Dratavo.ERG.Entities
{
    /// <summary>
    /// The form of <see cref="DeviceInfo"/> sent between proxy servers: the session key travels as
    /// bytes and the cipher is rebuilt on arrival.
    /// </summary>
    public class DeviceData
    {
        public string DeviceID { get; set; }
        public DateTime DeviceRegisterTime { get; set; }
        public byte[] key { get; set; }
    }
}
