/*
 * Database row storing an imported zip file with its version and import time.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DtdPackage : IDatabaseEntity
    {
        public int Id { get; set; }
        public byte[] ZipFile { get; set; }
        public DateTimeOffset ImportAt { get; set; }
        public string Version { get; set; }
    }
}
