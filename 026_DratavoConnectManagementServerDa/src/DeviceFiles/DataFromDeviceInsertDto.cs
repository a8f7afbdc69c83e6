/*
 * Carries the fields given when a device file record is inserted, including a token that the
 * entity itself derives from its location.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles
{
    public class DataFromDeviceInsertDto
    {
        public string FileName { get; set; }

        public string FileStoreLocation { get; set; }

        public int Id { get; set; }

        public long Size { get; set; }

        public DateTimeOffset UploadedOn { get; set; }

        public string Token { get; set; }
    }
}
