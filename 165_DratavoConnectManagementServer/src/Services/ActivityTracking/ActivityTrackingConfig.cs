namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

/// <summary>
/// Options bound from the "activityTracking" section; the sizes are not checked here, so zero or
/// negative values go straight to the channel and paging code.
/// </summary>
public class ActivityTrackingConfig
{
    public const string SectionName = "activityTracking";

    /// <summary>
    /// A safe switch to deactivate the Service
    /// </summary>
    public bool Deactivated { get; set; }

    /// <summary>
    /// The size of the queue that decides 
    /// how many Activities can be stored in-memory 
    /// before the Synchronization with the DB
    /// </summary>
    public int SyncQueueSize { get; set; }

    /// <summary>
    /// The size of a page for storing data
    /// The idea is que to synchronize
    /// This value is recommended to be more than the SyncQueueSize
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// The size of a page for data manipulation 
    /// that is performed at the Service Startup
    /// The bigger value the bigger load of a database
    /// </summary>
    public int StartupResetPageSize { get; set; }

    /// <summary>
    /// The number indicates how many iterations can be done 
    /// to handle the Service Startup logic
    /// </summary>
    public int StartupResetWatchdogCyclesCount { get; set; }
}
