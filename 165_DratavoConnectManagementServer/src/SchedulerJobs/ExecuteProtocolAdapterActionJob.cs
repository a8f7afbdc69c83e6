/*
 * Quartz job that sends one protocol action, named by its job data, to one protocol adapter.
 * Execute opens a database context, reads the protocol id, adapter id and action id from the job's
 * data map, and stops at the first missing key after logging it. SendActionMessage then wraps the
 * action id in a browser action view with no inputs and passes it to the protocol adapter service,
 * and the database context is disposed once that call completes.
 */
using System.Reflection;
using Quartz;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.SchedulerJobs
{
    public class ExecuteProtocolAdapterActionJob : IJob
    {
		public const string ProtocolIdKey= "ProtocolId";
		public const string ProtocolAdapterIdKey = "ProtocolAdapterId";
		/// <summary>
		/// The stored key text differs from the constant name, so scheduling code must use these
		/// constants rather than literal strings.
		/// </summary>
		public const string ActionIdKey = "ActionIdKey";

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        
        private IMsDbContextFactory MsDbContextFactory { get; }
        private IProtocolAdaptersService ProtocolAdaptersService { get; }

        public ExecuteProtocolAdapterActionJob(IMsDbContextFactory msDbContextFactory, IProtocolAdaptersService protocolAdaptersService)
        {
            MsDbContextFactory = msDbContextFactory;
            ProtocolAdaptersService = protocolAdaptersService;
        }

        public async Task Execute(IJobExecutionContext jobExecutionContext)
        {
            Log.Debug("Executing job {KeyName}",jobExecutionContext.JobDetail.Key.Name);
			// The context is created before the parameters are read, so a missing key still opens
			// and disposes one context.
			using (var context = MsDbContextFactory.CreateNewApplicationDbContext())
			{
				if (!GetParameterFromJobContext(jobExecutionContext, out int protocolId, ProtocolIdKey)) return;
				if (!GetParameterFromJobContext(jobExecutionContext, out int protocolAdapterId, ProtocolAdapterIdKey)) return;
				if (!GetParameterFromJobContext(jobExecutionContext, out string actionId, ActionIdKey)) return;

				await SendActionMessage(context, protocolId, protocolAdapterId, actionId);
			}
		}

        /// <summary>
        /// Reads one job data value and unboxes it to T. A missing key returns false with a default
        /// value; a value stored under a type other than T throws InvalidCastException, so the ids
        /// must be stored as int and the action id as string.
        /// </summary>
        private static bool GetParameterFromJobContext<T>(IJobExecutionContext jobExecutionContext, out T value, string key)
		{
			if (!jobExecutionContext.JobDetail.JobDataMap.TryGetValue(key, out var protocolIdObject))
			{
				Log.Error("Can't execute job because {Key} was not supplied", key);
				value = default;
				return false;
			}
			value = (T) protocolIdObject;
			return true;
		}


        private async Task SendActionMessage(Database.ApplicationDbContext context, int protocolId, int protocolAdapterId, string actionId)
        {
            Log.Debug("Sending {ActionId} message to protocol adapter {ProtocolAdapterId} with protocol {ProtocolId}", actionId, protocolAdapterId, protocolId);

            // The action carries an empty input set, so only actions needing no inputs can be
            // fired by this job.
            var actionView = new BrowserInputActionView {Id = actionId, Inputs = new Dictionary<string, InputView>()};
			
			// The returned task is awaited so the context stays alive until the call completes.
			await ProtocolAdaptersService.ExecuteProtocolActionForProtocolAdapterAsync(context, protocolAdapterId, new ProtocolActionExecutionView
                {
                    InputAction = actionView
                }, null, protocolId: protocolId);
        }
    }
}
