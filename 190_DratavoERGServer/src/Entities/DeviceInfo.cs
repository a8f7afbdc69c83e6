using System;
using System.Security.Cryptography;

namespace Dratavo.ERG.Entities
{
    /// <summary>
    /// A device that completed the session-key exchange, with the cipher built from its session key.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceID { get; set; }
        public DateTime DeviceRegisterTime { get; set; }
        public RijndaelManaged IPRijndaelObj { get; set; }
    }
}
