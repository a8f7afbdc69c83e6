using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.NetStandardCommon.Settings
{
    /// <summary>
    /// Defines an SQL table Truncation configuration template
    /// </summary>
    public interface ICommonDbTruncationConfig
    {

        /// <summary>
        /// The folder in which archives are stored
        /// </summary>
        string ArchiveFolder { get; set; }
        /// <summary>
        /// Whether or not archives will be deleted
        /// </summary>
        bool DeleteArchives { get; set; }
        
        /// <summary>
        /// Value and unit in which archives older than that will be deleted
        /// </summary>
        int DeleteArchivesTimeValue { get; set; }
        /// <summary>
        /// Value and unit in which archives older than that will be deleted
        /// </summary>
        TimeUnit DeleteArchivesTimeUnit { get; set; }
    }

    /// <summary>
    /// Defines an SQL table Truncation configuration template
    /// </summary>
    public interface IDbTruncationConfig
    {
        /// <summary>
        /// Whether or not to truncate a sql table
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Value in which 'old' logs will be truncated
        /// </summary>
        int TimeValue { get; set; }

        /// <summary>
        /// Unit in which the value will be specified (can be days, weeks or
        /// months)
        /// </summary>
        TimeUnit TimeUnit { get; set; }

        /// <summary>
        /// maximum allowable sql table size metric in Gb
        /// </summary>
        double SizeInGb { get; set; }

        /// <summary>
        /// Whether or not data in specified sql table will be archived to csv
        /// </summary>
        bool Archive { get; set; }
    }
}
