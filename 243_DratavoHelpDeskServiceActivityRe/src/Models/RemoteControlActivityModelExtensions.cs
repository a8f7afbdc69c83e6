/*
 * Maps a remote control activity between its database record and its REST model. ToModel adds the
 * device id and termination date to the shared fields of the general activity. ToData writes those
 * two fields with the id and needs the id to be set.
 */
using System;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class RemoteControlActivityModelExtensions
    {
        public static RemoteControlActivityModel ToModel(this RemoteControlActivityData remoteControlActivity, ActivityModel generalActivity)
        {
            if (remoteControlActivity == null)
            {
                throw new ArgumentNullException("remoteControlActivity");
            }

            var remoteControlActivityModel = new RemoteControlActivityModel();
            // generalActivity supplies the shared fields and is not null-checked here.
            remoteControlActivityModel.SetValues(generalActivity);
            remoteControlActivityModel.DeviceId = remoteControlActivity.DeviceId;
            remoteControlActivityModel.TerminationDate = remoteControlActivity.TerminationDate;

            return remoteControlActivityModel;
        }
        public static RemoteControlActivityData ToData(this RemoteControlActivityModel remoteControlActivity)
        {
            if (remoteControlActivity == null)
            {
                throw new ArgumentNullException("remoteControlActivity");
            }

            var remoteControlActivityData = new RemoteControlActivityData();
            // Throws InvalidOperationException if the model has no id yet.
            remoteControlActivityData.ActivityId = remoteControlActivity.ActivityId.Value;
            remoteControlActivityData.DeviceId = remoteControlActivity.DeviceId;
            remoteControlActivityData.TerminationDate = remoteControlActivity.TerminationDate;

            return remoteControlActivityData;
        }
    }
}
