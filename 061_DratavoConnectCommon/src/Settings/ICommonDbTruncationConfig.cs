/*
 * Archive settings: the target folder, and whether archives are deleted after
 * DeleteArchivesTimeValue counted in DeleteArchivesTimeUnit.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.Common.Settings;

public interface ICommonDbTruncationConfig
{
    string ArchiveFolder { get; set; }
    bool DeleteArchives { get; set; }
    int DeleteArchivesTimeValue { get; set; }
    TimeUnit DeleteArchivesTimeUnit { get; set; }
}
