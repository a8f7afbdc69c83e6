/*
 * Stores one installer file as a byte array with its import time, version, a SHA-256 hash string
 * and a token string; nothing here computes or checks the hash.
 */
using System;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class InstallerPackage : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public byte[] File
        {
            get; set;
        }

        public DateTimeOffset ImportAt
        {
            get; set;
        }

        public string Version
        {
            get; set;
        }

        public string Sha256Hash
        {
            get; set;
        }

        public string Token
        {
            get; set;
        }

    }

}
