/*
 * Truncation settings: an on/off flag, an age limit (TimeValue in TimeUnit), a size limit in
 * gigabytes, and an archive flag.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.Common.Settings;

public interface IDbTruncationConfig
{
    bool Enabled { get; set; }
    int TimeValue { get; set; }
    TimeUnit TimeUnit { get; set; }
    double SizeInGb { get; set; }
    bool Archive { get; set; }
}
