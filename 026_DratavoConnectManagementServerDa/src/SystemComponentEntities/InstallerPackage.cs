/*
 * Database row storing an installer file with its version, import time, SHA-256 hash, token and
 * runtime identifier.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class InstallerPackage : IDatabaseEntity
    {
        public int Id { get; set; }
        public byte[] File { get; set; }
        public DateTimeOffset ImportAt { get; set; }
        public string Version { get; set; }
        public string Sha256Hash { get; set; }
        public string Token { get; set; }
        public string RuntimeIdentifier { get; set; }
    }
}
