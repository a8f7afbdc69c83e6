/*
 * Database entity for a file uploaded from a device, with its store location, size, upload time,
 * optional user and rule, and a purpose that defaults to "Diagnostics".
 */
using System;

using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles
{
    public class DataFromDevice : IDatabaseEntity
    {
        public int Id { get; set; }

        public string ContentType { get; set; }

        public int DeviceId { get; set; }

        public string FileName { get; set; }

        public string FileStoreLocation { get; set; }

        public long Size { get; set; }

        public DateTimeOffset UploadedOn { get; set; }

        public int? UserId { get; set; }

        public int? RuleId { get; set; }

        /// <summary>
        /// Computed from FileStoreLocation on every read; with no setter, it has no value of its
        /// own to store.
        /// </summary>
        public string FileStoreToken => FileStoreUrlParser.ExtractToken(FileStoreLocation);

        public string Purpose { get; set; } = DataFromDeviceConstants.DefaultPurpose;
    }

    public class DataFromDeviceConstants
    {
        public static string DefaultPurpose = "Diagnostics";
    }
}
