/*
 * Stores one imported package as a zip byte array with its import time and version string, under
 * an integer Id.
 */
using System;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class DtdPackage : IDatabaseEntity
    {

        public int Id
        {
            get; set;
        }

        public byte[] ZipFile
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

    }

}
