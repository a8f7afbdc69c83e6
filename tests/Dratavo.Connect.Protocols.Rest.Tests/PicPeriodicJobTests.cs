/*
 * Checks that PicPeriodicJob, built with a stub state object and a stub message sender, sends a
 * device search to the single PIC instance the state reports. The state stub answers every
 * settings lookup with one instance at pic-agent:8443. The sender stub records the first search
 * input in a task completion source, and the test awaits that source. The API definition is added
 * and the connection is marked present before the test starts waiting.
 */
using System.Collections.Generic;
using CommCommon;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.TasksTools;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Xunit;

namespace Dratavo.Connect.Protocols.Rest.Tests;

/// <summary>
/// The PIC periodic job: once the adapter has its HTTP connection and the PIC API is registered, each tick asks every
/// registered PIC instance to search for new devices.
/// </summary>
public class PicPeriodicJobTests
{
    [Fact]
    public async Task AJobLeftActiveInItsSettingsAsksTheRegisteredPicInstanceToSearch()
    {
        // The job period is one second, so a first tick should fall well inside the 30-second wait
        // below.
        var settings = new PicPeriodicJobSettings { Deactivated = false, Debug = true, JobPeriodSec = 1 };
        var sender = new Sender();
        using var job = new PicPeriodicJob(new State(settings), sender, TimeProvider.System, new MultiTaskTrackerFactory(), StatisticsService.Instance);

        job.TryAddApiDefinitions(new RestAPI { Id = RestConstants.EPSON_PIC });
        job.SetConnectionPresent();

        // The instance id the search carries is the ApiIpAddress the state stub returns, so the
        // job took its target from GetAllSettingsForApi.
        var search = await sender.Search.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal("pic-agent:8443", search.ApiInstanceId);
    }

    private sealed class Sender : IPicMessagesSender
    {
        /// <summary>
        /// RunContinuationsAsynchronously stops the awaiting test from resuming inside TrySetResult
        /// on the job's own thread.
        /// </summary>
        public TaskCompletionSource<InputNG> Search { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<InputNG> SendPicDevicesSearchMessageAsync(InputNG input, RestAPI apiDefinition)
        {
            Search.TrySetResult(input);
            // The reply is a Failure message, because the test checks only what was sent and not
            // how the job handles the answer.
            return Task.FromResult(new InputNG("Failure"));
        }

        public Task<InputNG> SendPicDevicesDiscoveryMessageAsync(InputNG input, RestAPI apiDefinition) => Task.FromResult(new InputNG("Failure"));
    }

    private sealed class State(PicPeriodicJobSettings settings) : IRestStateObject
    {
        public PicPeriodicJobSettings PicPeriodicJobSettings => settings;
        /// <summary>
        /// Every API id yields the same single instance, so the job sees exactly one PIC instance.
        /// </summary>
        public List<RestSettings> GetAllSettingsForApi(string apiId) => [new RestSettings { ApiIpAddress = "pic-agent:8443" }];
        public ComponentType PaComponentType => ComponentType.ProtocolAdapter;
        public ProtocolAdapterPurpose PaPurpose => default;
        public void GetInitialConnectionParameters(ProtocolAdapterInfoMessage protocolAdapterInfoMessage) { }
        public void AddCertificateData(CertificateData certificateData) { }
        public List<CertificateData> GetCertificateList() => [];
    }
}
