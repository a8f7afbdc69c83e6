/*
 * Quartz job that, on each run, logs its job key and has the remote protocol adapter update
 * service turn stalled processed updates into failed ones. The work is done synchronously, so
 * Execute returns a completed task.
 */
using System.Reflection;
using Quartz;
using Serilog;
using Dratavo.Connect.ManagementServer.Services.Communication;
namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
	public class RefreshRemotePaUpdateStatusJob : IJob
	{
		private readonly IProtocolAdapterRemoteUpdateService protocolAdapterRemoteUpdateService;

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public RefreshRemotePaUpdateStatusJob(IProtocolAdapterRemoteUpdateService protocolAdapterRemoteUpdateService)
		{
			this.protocolAdapterRemoteUpdateService = protocolAdapterRemoteUpdateService;
		}

		public Task Execute(IJobExecutionContext jobExecutionContext)
		{
			Log.Debug("Executing job {KeyName}", jobExecutionContext.JobDetail.Key.Name);

			// The service call is not awaited, so any exception it throws reaches Quartz directly
			// from Execute.
			protocolAdapterRemoteUpdateService.SetStalledProcessedToFailed();

            return Task.CompletedTask;
		}
	}
}
