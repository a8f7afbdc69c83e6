/*
 * Shared archive settings: the target folder and whether archives are deleted, with the age given
 * as a value plus a TimeUnit.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.Common.Settings;

public interface ICommonDbTruncationConfig
{
    string ArchiveFolder { get; set; }
    bool DeleteArchives { get; set; }
    int DeleteArchivesTimeValue { get; set; }

    public TimeUnit DeleteArchivesTimeUnit { get; set; }
}
