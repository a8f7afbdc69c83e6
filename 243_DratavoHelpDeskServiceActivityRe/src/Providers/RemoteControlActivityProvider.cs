/*
 * Checks remote control activities before create and update calls go on to the generic
 * activity-type base class. An input is rejected unless it is non-null, is a
 * RemoteControlActivityModel and has a non-empty DeviceId. The model and data conversions are
 * handed to the model and data classes themselves.
 */
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using System;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers
{
    public class RemoteControlActivityProvider : ActivityTypeProvider<RemoteControlActivityModel, RemoteControlActivityData>
    {
        /// <summary>
        /// The remote control data provider is passed to the base class in the place where it
        /// expects a type data provider.
        /// </summary>
        public RemoteControlActivityProvider(IActivityDataProvider activityDataProvider, IRemoteControlActivityDataProvider remoteControlActivityDataProvider)
            : base(activityDataProvider, remoteControlActivityDataProvider)
        {
        }

        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            Log.TraceBegin();

            if (newActivity == null)
            {
                throw new ArgumentNullException("newActivity");
            }
            RemoteControlActivityModel model = newActivity as RemoteControlActivityModel;
            if (model == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "newActivity");
            }
            // IsNullOrEmpty rejects null and "", but a whitespace-only id such as " " gets
            // through.
            if (String.IsNullOrEmpty(model.DeviceId))
            {
                throw new ArgumentException("No device id specified", "newActivity");
            }

            // The reference is replaced with the base result, so the logged ActivityId comes from
            // the returned object. The logged DeviceId still comes from the caller's model.
            newActivity = base.CreateActivity(newActivity);

            Log.DebugFormat("Created remote control activity with id {0} for device {1}", newActivity.ActivityId, model.DeviceId);
            Log.TraceEnd();

            return newActivity;
        }

        public override ActivityModel UpdateActivity(ActivityModel activity, bool updateCreationDate)
        {
            Log.TraceBegin();

            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }
            RemoteControlActivityModel model = activity as RemoteControlActivityModel;
            if (model == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", "activity");
            }
            // These are the same three checks as on create, and they run before the base update is
            // called.
            if (String.IsNullOrEmpty(model.DeviceId))
            {
                throw new ArgumentException("No device id specified", "activity");
            }

            // updateCreationDate is passed to the base unchanged. This override adds no date
            // handling of its own.
            activity = base.UpdateActivity(activity, updateCreationDate);

            Log.TraceEnd();

            return activity;
        }

        /// <summary>
        /// Conversion is delegated entirely to the data object, so a null data argument throws
        /// here.
        /// </summary>
        protected override RemoteControlActivityModel ToModel(ActivityModel generalActivity, RemoteControlActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        protected override RemoteControlActivityData ToData(RemoteControlActivityModel model)
        {
            return model.ToData();
        }

        /// <summary>
        /// Static logger shared by all instances for trace and debug output.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemoteControlActivityProvider));
    }
}
