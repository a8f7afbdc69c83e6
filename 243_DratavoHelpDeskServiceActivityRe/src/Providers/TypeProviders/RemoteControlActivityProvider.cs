/*
 * Checks remote-control activities before passing creation and updates to the generic
 * ActivityTypeProvider base, and converts between the remote-control model and its data form.
 * Create and update both reject a null argument, any model that is not a
 * RemoteControlActivityModel, and a null or empty DeviceId, so these overrides pass only
 * remote-control activities with a device to the base.
 */
using System;
using log4net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Activity.RestApi.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders
{
    public class RemoteControlActivityProvider : ActivityTypeProvider<RemoteControlActivityModel, RemoteControlActivityData>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemoteControlActivityProvider));

        public RemoteControlActivityProvider(IActivityDataProvider activityDataProvider, IRemoteControlActivityDataProvider remoteControlActivityDataProvider) : base(activityDataProvider, remoteControlActivityDataProvider)
        {
        }

        public override ActivityModel CreateActivity(ActivityModel newActivity)
        {
            Log.TraceBegin();

            if (newActivity == null)
            {
                throw new ArgumentNullException(nameof(newActivity));
            }

            // The as cast yields null for any other model type, and the next check turns that into
            // an ArgumentException.
            var model = newActivity as RemoteControlActivityModel;

            if (model == null)
            {
                throw new ArgumentException("Activity type is not supported by this provider", nameof(newActivity));
            }

            if (string.IsNullOrEmpty(model.DeviceId))
            {
                throw new ArgumentException("No device id specified", nameof(newActivity));
            }

            // The result returned by the base replaces the argument, so the log below reports the
            // ActivityId from the created activity, while DeviceId comes from the checked input
            // model.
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
                throw new ArgumentNullException(nameof(activity));
            }

            var model = activity as RemoteControlActivityModel;

            // Past this check model is non-null, because activity is non-null and of the right
            // type, so reading DeviceId below cannot fail.
            if(!(activity is RemoteControlActivityModel))
            {
                throw new ArgumentException("Activity type is not supported by this provider", nameof(activity));
            }

            if (string.IsNullOrEmpty(model.DeviceId))
            {
                throw new ArgumentException("No device id specified", nameof(activity));
            }

            activity = base.UpdateActivity(activity, updateCreationDate);

            Log.TraceEnd();
            return activity;
        }

        /// <summary>
        /// Builds the typed model from the general activity together with its stored remote-control
        /// data.
        /// </summary>
        protected override RemoteControlActivityModel ToModel(ActivityModel generalActivity, RemoteControlActivityData data)
        {
            return data.ToModel(generalActivity);
        }

        /// <summary>
        /// Converts in the opposite direction, from the typed model to the remote-control data.
        /// </summary>
        protected override RemoteControlActivityData ToData(RemoteControlActivityModel model)
        {
            return model.ToData();
        }
    }
}
