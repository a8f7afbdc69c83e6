/*
 * Turns incoming semantic tags for a device into follow-up actions. When an edge appliance reports
 * a firmware update success, it schedules one device discovery run on that adapter after a
 * five-minute delay. A shared flag, set and cleared under a lock, makes further success tags
 * arriving while a run is pending add no second timer. The timer callback runs the
 * "DiscoverDevices" protocol action with the database context passed in, then clears the flag and
 * disposes the timer.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services;

public class SemanticTagProcessorService : ISemanticTagProcessorService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

    private IProtocolAdaptersService ProtocolAdaptersService { get; }

    private bool firmwareUpdateFlag;
    private readonly object firmwareUpdateLock = new();
    private const int DeviceDiscoveryTimeout = 5 * 60 *1000; //5 minutes in milliseconds

    public SemanticTagProcessorService(IProtocolAdaptersService protocolAdaptersService)
    {
        ProtocolAdaptersService = protocolAdaptersService;
    }

    /// <summary>
    /// Returns quietly on a null tag list, and logs then returns when either the adapter or the
    /// protocol lookup comes back null. Tags other than firmware update success, or adapters of
    /// another component type, are skipped.
    /// </summary>
    public void ProcessIncomingAlerts(ApplicationDbContext context, List<SemanticTag> semanticTags, int deviceId, int protocolAdapterId, int protocolId)
    {
        if (semanticTags is null)
            return;

        Log.Information("Processing incoming Semantic Tags: {SemanticTags}", semanticTags);

        var pa = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapterId);
        var pr = ProtocolAdaptersService.GetProtocolById(protocolId);

        if(pa is null)
        {
            Log.Error("Didn't find protocol adapter with internal Id {ProtocolAdapterId}", protocolAdapterId);
            return;
        }

        if (pr is null)
        {
            Log.Error("Didn't find protocol with internal Id {ProtocolId}", protocolId);
            return;
        }

        foreach (var semanticTag in semanticTags)
        {
        switch (semanticTag)
            {
                case SemanticTag.FirmwareUpdateSuccess when pa.ComponentType == ComponentType.EdgeAppliance:

                    // The bool result is ignored, so a failed timer setup is only visible in the
                    // log.
                    ProcessFirmwareUpdateSuccess(context, pa.Id, pr.Id);

                    break;
            }
        }
    }

    /// <summary>
    /// Returns true both when a discovery is already pending and when a new one is scheduled, and
    /// returns false only if timer setup throws.
    /// </summary>
    private bool ProcessFirmwareUpdateSuccess(ApplicationDbContext context, int protocolAdapterId , int protocolId)
    {
        if (firmwareUpdateFlag)
            return true;
        lock (firmwareUpdateLock)
        {
            firmwareUpdateFlag = true;
        }
        var timer = new System.Timers.Timer(DeviceDiscoveryTimeout);
        try
        {
            // Errors from the protocol action are caught and logged, so the flag is still cleared
            // and the timer still disposed afterwards.
            timer.Elapsed += async (source, args) =>
            {
                try
                {
                    await ProtocolAdaptersService.ExecuteProtocolActionForProtocolAdapterAsync(
                            context,
                            protocolAdapterId,
                            GetExecutionView("DiscoverDevices"),
                            userId: null,
                            protocolId: protocolId)
                        .ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Failed to schedule DiscoverDevices Job for Flag {FirmwareUpdateSuccess}", SemanticTag.FirmwareUpdateSuccess);
                }
                // Clearing the flag lets the next success tag schedule a new discovery.
                lock(firmwareUpdateLock)
                    firmwareUpdateFlag = false;
                timer.Dispose();
            };
            // With AutoReset off the timer fires once, 300000 ms after being enabled.
            timer.AutoReset = false;
            timer.Enabled = true;
        }
        catch (Exception e)
        {
            timer.Dispose();
            // Resetting the flag here stops a failed setup from blocking later tags.
            lock (firmwareUpdateLock)
            {
                firmwareUpdateFlag = false;
            }
            Log.Error(e, "Failed to run the timer for Flag {FirmwareUpdateSuccess}", SemanticTag.FirmwareUpdateSuccess);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds a request for the given action id with an empty input dictionary.
    /// </summary>
    private static ProtocolActionExecutionView GetExecutionView(string actionId)
    {
        var inputText = new BrowserInputActionView
        {
            Id = actionId,
            Inputs = new Dictionary<string, InputView>()
        };

        var executionView = new ProtocolActionExecutionView
        {
            InputAction = inputText
        };
        return executionView;
    }
}
