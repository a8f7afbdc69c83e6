/*
 * Tracks protocol instances of a few selected protocols that lose their assignment, and after a
 * quiet period asks their adapters to unregister them. Run resolves the internal ids of the
 * selected protocols from the protocol definitions and attaches the timer handler, so it has to
 * run before ResetTimer is useful. The two marking methods share one concurrent dictionary that
 * holds an orphaned flag for each instance id. ResetTimer restarts a one-shot 10 second countdown.
 * When it elapses, the cleanup drains the dictionary, groups orphaned ids by protocol id and sends
 * one unregister action per group.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service responsible for cleaning up orphaned protocol instances
/// </summary>
public class ProtocolInstanceCleanupService : IProtocolInstanceCleanupService, IDisposable
{
    #region Constructors

    /// <summary>
    /// Instantiate an instance of <see cref="ProtocolInstanceCleanupService" />
    /// </summary>
    /// <param name="msDbContextFactory"></param>
    /// <param name="protocolAdaptersService"></param>
    public ProtocolInstanceCleanupService(IMsDbContextFactory msDbContextFactory, IProtocolAdaptersService protocolAdaptersService)
    {
        MsDbContextFactory = msDbContextFactory;
        ProtocolAdaptersService = protocolAdaptersService;

        // Without auto reset the timer fires once per Start, and it stays disabled until
        // ResetTimer starts it, so no cleanup runs on its own.
        cleanUpTimer.AutoReset = false;
        cleanUpTimer.Enabled = false;
    }

    #endregion

    #region Runnable

    public void Run()
    {
        // The definitions are materialized once so that the three lookups below reuse the same
        // list.
        var protocols = ProtocolAdaptersService.GetProtocols().ToList();

        // This is a case-insensitive substring match, so several definitions can qualify, for
        // example names "SNMP v1" and "snmp v3"; their internal ids are all kept in a set.
        var protocolInstanceViews = protocols?.Where(x => x.Name.Contains(SnmpProtocolNameIdentifier, StringComparison.InvariantCultureIgnoreCase));

        SnmpProtocolIds = protocolInstanceViews?.Select(x => x.InternalId).ToHashSet();
        if (SnmpProtocolIds == null || SnmpProtocolIds.Count == 0)
        {
            Log.Warning("Cannot find SNMP protocol internal id from protocol defs");
        }

        // Unlike the substring rule above, this needs an exact name match ignoring case, and only
        // the first match is taken; a missing definition leaves the id null, which makes it never
        // match in DoesProtocolInstanceNeedCleanUp.
        SatoProtocolId = protocols?.FirstOrDefault(x => x.Name.Equals(SatoProtocolName, StringComparison.InvariantCultureIgnoreCase))?.InternalId;

        if (string.IsNullOrEmpty(SatoProtocolId))
        {
            Log.Warning("Cannot find SATO protocol internal id from protocol defs");
        }

        OnvifProtocolId = protocols?.FirstOrDefault(x => x.Name.Equals(OnvifProtocolName, StringComparison.InvariantCultureIgnoreCase))?.InternalId;

        if (string.IsNullOrEmpty(OnvifProtocolId))
        {
            Log.Warning("Cannot find ONVIF protocol internal id from protocol defs");
        }

        // The handler is attached here, so if the timer is started before Run, nothing handles its
        // elapse.
        this.cleanUpTimer.Elapsed += OnCleanUpTimerElapsed;
        // CleanUpWaitTime is in milliseconds, so cleanup starts 10 seconds after the last
        // ResetTimer call.
        this.cleanUpTimer.Interval = CleanUpWaitTime;
    }

    public void Dispose()
    {
        // Stop comes before detaching so that no further elapse reaches the handler.
        this.cleanUpTimer.Stop();
        this.cleanUpTimer.Elapsed -= OnCleanUpTimerElapsed;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Restricts tracking to the resolved protocols; a null or empty id returns false, so an
    /// unresolved null id can never match.
    /// </summary>
    private bool DoesProtocolInstanceNeedCleanUp(string protocolInternalId)
    {
        if (string.IsNullOrEmpty(protocolInternalId))
        {
            return false;
        }

        return protocolInternalId == SatoProtocolId || (SnmpProtocolIds != null && SnmpProtocolIds.Contains(protocolInternalId)) || protocolInternalId == OnvifProtocolId;
    }

    public void EvaluateAndSetIfProtocolInstanceIsOrphaned(int oldProtocolInstanceId, int newProtocolInstanceId)
    {
        // Same old and new id means the assignment kept its instance, so nothing becomes orphaned.
        if (oldProtocolInstanceId == newProtocolInstanceId)
        {
            return; // The instance was updated, not reassigned
        }

        ProtocolInstance oldProtocolInstance = ProtocolAdaptersService.GetProtocolInstanceById(oldProtocolInstanceId);
        ProtocolInstance newProtocolInstance = ProtocolAdaptersService.GetProtocolInstanceById(newProtocolInstanceId);
        if (oldProtocolInstance == null)
        {
            Log.Error("Failed to find protocol instance with ID {OldProtocolInstanceId}", oldProtocolInstanceId);
            return;
        }

        if (newProtocolInstance == null)
        {
            Log.Error("Failed to find protocol instance with ID {NewProtocolInstanceId}", newProtocolInstanceId);
            return;
        }

        int oldPid = oldProtocolInstance.ProtocolToProtocolAdapter.ProtocolId;
        int newPid = newProtocolInstance.ProtocolToProtocolAdapter.ProtocolId;
        // Orphaning is only judged when the instance is replaced by another instance of the same
        // protocol.
        if (oldPid != newPid)
        {
            Log.Warning("Unable to check if protocol instance with ID {OldProtocolInstanceId} is orphaned: " +
                        "Protocol ID {OldPid} does not match protocol ID {NewPid} from new protocol instance with ID {NewProtocolInstanceId}",
                oldProtocolInstanceId, oldPid, newPid, newProtocolInstanceId);
            return;
        }

        ProtocolDefinition protocol = ProtocolAdaptersService.GetProtocolById(oldPid);
        if (protocol == null)
        {
            Log.Error("Failed to find protocol with ID {OldPid}", oldPid);
            return;
        }

        // Passes the definition's internal string id, since the filter in
        // DoesProtocolInstanceNeedCleanUp compares internal ids, not numeric ones.
        EvaluateAndSetIfProtocolInstanceIsOrphaned(protocol.InternalId, oldProtocolInstanceId);
    }

    private void EvaluateAndSetIfProtocolInstanceIsOrphaned(string protocolInternalId, int oldProtocolInstanceId)
    {
        if (!DoesProtocolInstanceNeedCleanUp(protocolInternalId))
        {
            return;
        }

        // GetOrAdd keeps an existing value, so an instance already recorded as not orphaned
        // (false) stays false. Example: id 7 absent becomes true and is logged; id 7 present as
        // false is left unchanged and nothing is logged.
        if (ProtocolInstancesTracker.GetOrAdd(oldProtocolInstanceId, true))
        {
            Log.Debug("Protocol instance id {OldProtocolInstanceId} is now considered orphaned", oldProtocolInstanceId);
        }
    }

    public void SetProtocolInstanceNotOrphaned(string protocolInternalId, int? protocolInstanceId)
    {
        if (!DoesProtocolInstanceNeedCleanUp(protocolInternalId))
        {
            return;
        }

        // If the id is absent, GetOrAdd adds false and returns false, so the condition stops
        // there. That false entry also blocks a later orphan mark until cleanup drains it. If the
        // entry is true, TryUpdate flips it to false only while it is still true.
        if (protocolInstanceId != null
            && ProtocolInstancesTracker.GetOrAdd(protocolInstanceId.Value, false)
            && ProtocolInstancesTracker.TryUpdate(protocolInstanceId.Value, false, true))
        {
            Log.Debug("Protocol instance id {ProtocolInstanceId} is no longer considered orphaned", protocolInstanceId);
        }
    }

    /// <summary>
    /// Stop then Start restarts the full interval, so repeated calls keep postponing cleanup until
    /// the calls go quiet.
    /// </summary>
    public void ResetTimer()
    {
        this.cleanUpTimer.Stop();
        this.cleanUpTimer.Start();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Call back from cleanUpTimer. Will clean the orphan
    /// Since the elapsed event is called from a different thread, we need to await to prevent it from being garbage collected until the operation is completed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private async void OnCleanUpTimerElapsed(object sender, ElapsedEventArgs args)
    {
        // The handler is async void, so the awaited method catches every exception itself rather
        // than letting one escape here.
        await CleanUpOrphanedProtocolInstancesAsync().ConfigureAwait(false);
    }

    public async Task CleanUpOrphanedProtocolInstancesAsync()
    {
        try
        {
            // Returns early so that no database context is created when nothing is tracked.
            if (ProtocolInstancesTracker.Count == 0)
            {
                return;
            }

            // One context serves every group's action execution and is disposed when the method
            // returns.
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            // Execute input action grouped by protocol definition 
            ConcurrentDictionary<int, List<int>> protocolInstanceGroupedByProtocolId = new ConcurrentDictionary<int, List<int>>();
            // Keys is a snapshot, and each entry is removed whether it is orphaned or not. Entries
            // added during the loop wait for the next run, and entries already drained are not put
            // back if a later step throws.
            foreach (int protocolInstanceId in ProtocolInstancesTracker.Keys)
            {
                if (ProtocolInstancesTracker.TryRemove(protocolInstanceId, out bool isOrphaned) && isOrphaned)
                {
                    Log.Information("Deleting orphaned API instance id={InstanceId}", protocolInstanceId);
                    var protocolInstance = ProtocolAdaptersService.GetProtocolInstanceById(protocolInstanceId);
                    // An instance that cannot be found, or has no adapter link, is skipped; it was
                    // already removed from the tracker, so it is not retried.
                    if (protocolInstance?.ProtocolToProtocolAdapter == null)
                    {
                        Log.Warning("ProtocolInstance with id={InstanceId} or its protocol id not found.", protocolInstanceId);
                        continue;
                    }

                    int protocolId = protocolInstance.ProtocolToProtocolAdapter.ProtocolId;
                    // Groups ids by numeric protocol id; for example, instances 3 and 5 on
                    // protocol 2 and instance 9 on protocol 4 give {2: [3, 5], 4: [9]}.
                    if (!protocolInstanceGroupedByProtocolId.TryGetValue(protocolId, out List<int> protocolInstances))
                    {
                        protocolInstances = new List<int>();
                        protocolInstanceGroupedByProtocolId[protocolId] = protocolInstances;
                    }

                    protocolInstances.Add(protocolInstanceId);
                }
            }

            foreach ((int protocolId, List<int> protocolInstanceIds) in protocolInstanceGroupedByProtocolId)
            {
                // Each group gets a single unregister action with no inputs.
                var protocolInstanceActionExecutionView = new ProtocolInstanceActionExecutionView
                {
                    ProtocolInstanceIds = protocolInstanceIds,
                    InputAction = new BrowserInputActionView
                    {
                        Id = Dratavo.Connect.Common.ProtocolAdapterMessageConstants.ActionIdUnregister,
                        Inputs = new Dictionary<string, InputView>()
                    }
                };

                // No user id is passed, and groups run one after another on the shared context.
                await ProtocolAdaptersService.ExecuteProtocolInstancesActionAsync
                        (context, protocolInstanceActionExecutionView, null, protocolId)
                    .ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception cleaning up orphaned protocol instances");
        }
    }


    #endregion

    #region Properties

    private string SatoProtocolId { get; set; }
    private string OnvifProtocolId { get; set; }

    /// <summary>
    /// Starts empty and is replaced by Run with the ids matched by name.
    /// </summary>
    private HashSet<string> SnmpProtocolIds { get; set; } = new HashSet<string>();

    private readonly System.Timers.Timer cleanUpTimer = new System.Timers.Timer();

    /// <summary>
    /// Keep track on protocol instances IDs that are orphaned. 
    /// Uses thread safe data structure since there will be two BAU threads that may update the value
    /// <para>
    /// <see cref="Int32" /> : Protocol Instance Id <br />
    /// <see cref="Boolean" /> : True if the protocol instance is orphaned, false otherwise
    /// </para>
    /// </summary>
    private ConcurrentDictionary<int, bool> ProtocolInstancesTracker { get; } = new ConcurrentDictionary<int, bool>();

    private IMsDbContextFactory MsDbContextFactory { get; }

    private IProtocolAdaptersService ProtocolAdaptersService { get; }

    #endregion Properties

    #region Consts/ fields

    /// <summary>
    /// The logger is tagged with this class as its source context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext<ProtocolInstanceCleanupService>();

    private const int CleanUpWaitTime = 10000;
    private const string SatoProtocolName = "SATO HTTP";
    private const string SnmpProtocolNameIdentifier = "Snmp";
    private const string OnvifProtocolName = "DRATAVO ONVIF";

    #endregion
}
