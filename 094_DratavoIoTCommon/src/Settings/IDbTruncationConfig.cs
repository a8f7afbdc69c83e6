/*
 * Truncation settings: an enable switch, a time limit given as a value plus a TimeUnit, a size
 * limit in gigabytes, and whether to archive.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.Common.Settings;
    
public interface IDbTruncationConfig
{
    bool Enabled { get; set; }
    int TimeValue { get; set; }

    public TimeUnit TimeUnit { get; set; }
    public double SizeInGb { get; set; }
    public bool Archive { get; set; }
}
