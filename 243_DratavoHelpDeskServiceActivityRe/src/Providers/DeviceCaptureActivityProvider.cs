/*
 * Validates and stores device capture activities through the generic ActivityTypeProvider base. On
 * create, it fills in the model's connection name, looking it up through the connections service
 * when a connection id is given, and then passes the model to the base. On delete, it removes the
 * record through the base and then always publishes a delete message without waiting for it. The
 * connections service gets a token generated for a service claim, not one from the caller's
 * Identity.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Unity;
using Unity.Injection;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Account;
using System.Security.Claims;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    public class DeviceCaptureActivityProvider : ActivityTypeProvider<DeviceCaptureActivityModel,DeviceCaptureActivityData>
    {
        /// <summary>
        /// No activity service is injected here. Identity is used only to fill UserId in delete
        /// messages.
        /// </summary>
        public DeviceCaptureActivityProvider(
            IActivityDataProvider activityDataProvider,
            IDeviceCaptureActivityDataProvider deviceCaptureActivityDataProvider,
            IMessenger messenger,
            ClaimsIdentity identity,
            ITokenGenerator tokenGenerator,
            IMcConnectionsService mcConnectionsService)
            : base(activityDataProvider,deviceCaptureActivityDataProvider)
        {
            Messenger = messenger;
            TokenGenerator = tokenGenerator;
            Identity = identity;
            MCConnectionsService = mcConnectionsService;
        }
        public IMessenger Messenger { get; set; }
        public IMcConnectionsService MCConnectionsService { get; set; }
        public ITokenGenerator TokenGenerator { get; set; }
        public ClaimsIdentity Identity { get; set; }
        private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceCaptureActivityProvider));

        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            Log.TraceBegin();
            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }
            var deviceCaptureActivityModel = newActivity as DeviceCaptureActivityModel;
            if (deviceCaptureActivityModel == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }
            // The name defaults to "Default Instance" and keeps that value only when no
            // McConnectionId is given. With an id, the looked-up name replaces it, and a null
            // lookup result leaves the name null.
            deviceCaptureActivityModel.McConnectionName = "Default Instance";

            if (deviceCaptureActivityModel.McConnectionId != null)
            {
                // .Result blocks until the connections service answers, so a failing call throws
                // here before anything is created.
                var mcConnectionModel= PrepareMcConnectionService().GetMcConnection(deviceCaptureActivityModel.McConnectionId.Value).Result;
                deviceCaptureActivityModel.McConnectionName = mcConnectionModel?.ConnectionName;
            }
            Log.TraceEnd();
            return base.CreateActivity(deviceCaptureActivityModel);
        }

        /// <summary>
        /// Does not wait for the publish (it retries for long and runs inside the delete's
        /// transaction); a failed publish is logged.
        /// </summary>
        public override void DeleteActivity(ActivityModel activity)
        {
            base.DeleteActivity(activity);
            
            // Unlike attachment deletes, every device capture delete publishes a message, with no
            // FileId or parent check.
            var messageContent = new OperationMessageContent<ActivityModel>
            {
                Operation = ResourceOperation.Delete,
                ElementId = activity.ActivityId.ToString(),
                ParentId = activity.ParentActivityId.ToString(),
                ElementType = activity.ActivityType,
                ElementSource = "activity",
                UserId = Identity.GetUserInfoId(),
                OldValue = activity.ToInternalModel()
            };

            // The publish is fire and forget: the continuation runs only for a faulted publish and
            // logs its exception.
            Messenger.Publish(MessageNames.Action.Delete(activity.ActivityType), messageContent)
                .ContinueWith(t => Log.Error("Publishing the delete message failed.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        private IMcConnectionsService PrepareMcConnectionService()
        {
            // A new, empty identity with a single Service=Account claim, so the token isn't
            // derived from the caller's Identity.
            var identity = new ClaimsIdentity();
            var claims = new Claim[1] { new Claim("Service", "Account") };
            var token = TokenGenerator.GenerateHelpDeskToken(identity, 600, claims);
            var mcConnectionsService = MCConnectionsService;
            // The token is applied to the same service instance held in MCConnectionsService; the
            // local variable is just another reference to it.
            mcConnectionsService.Connection.ApplyToken(token);
            return mcConnectionsService;
        }

        #region override

        /// <summary>
        /// These are conversion hooks the base provider uses between stored device capture data and
        /// the typed model. ToData rejects a null model.
        /// </summary>
        protected override DeviceCaptureActivityModel ToModel(ActivityModel generalActivity, DeviceCaptureActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override DeviceCaptureActivityData ToData(DeviceCaptureActivityModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            return model.ToData();
        }
        #endregion
    }
}
