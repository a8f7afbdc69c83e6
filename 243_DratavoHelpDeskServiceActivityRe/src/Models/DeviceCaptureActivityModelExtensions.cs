/*
 * Maps a device capture activity between its database record and its REST model. ToModel starts
 * from the general activity's shared fields and then copies the device and connection fields.
 * Capture type and status are stored as integers in the record and exposed as enums on the model.
 * ToData reverses the mapping and, unlike most typed converters here, accepts a model without an
 * id.
 */
using System;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class DeviceCaptureActivityModelExtensions
    {
        public static DeviceCaptureActivityModel ToModel(this DeviceCaptureActivityData deviceCaptureData, ActivityModel generalActivity)
        {
            if (deviceCaptureData == null)
            {
                throw new ArgumentNullException("deviceCaptureData");
            }

            var deviceActivityModel = new DeviceCaptureActivityModel();
            // Shared fields come from generalActivity, which is not null-checked here.
            deviceActivityModel.SetValues(generalActivity);

            deviceActivityModel.DeviceId = deviceCaptureData.DeviceId;
            deviceActivityModel.DeviceName = deviceCaptureData.DeviceName;
            deviceActivityModel.McConnectionId = deviceCaptureData.McConnectionId;
            deviceActivityModel.McConnectionName = deviceCaptureData.McConnectionName;

            // Enum casts do not validate, so an integer with no named member passes through
            // unchanged instead of failing.
            deviceActivityModel.CaptureTypes = (DeviceCaptureActivityTypes) deviceCaptureData.CaptureType;
            deviceActivityModel.Status = (DeviceCaptureActivityStatus) deviceCaptureData.Status;

            return deviceActivityModel;
        }

        public static DeviceCaptureActivityData ToData(this DeviceCaptureActivityModel deviceCaptureActivity)
        {
            if (deviceCaptureActivity == null)
            {
                throw new ArgumentNullException("deviceCaptureActivity");
            }

            var deviceCaptureActivityData = new DeviceCaptureActivityData();
            // Same -1 fallback as the general ToData, so a device capture model without an id can
            // still be converted.
            deviceCaptureActivityData.ActivityId = deviceCaptureActivity.ActivityId ?? -1;

            deviceCaptureActivityData.DeviceId = deviceCaptureActivity.DeviceId;
            deviceCaptureActivityData.DeviceName = deviceCaptureActivity.DeviceName;
            deviceCaptureActivityData.McConnectionId = deviceCaptureActivity.McConnectionId;
            deviceCaptureActivityData.McConnectionName = deviceCaptureActivity.McConnectionName;

            // Casting back to int restores exactly the stored integer, so a round trip keeps even
            // values the enums do not name.
            deviceCaptureActivityData.CaptureType = (int) deviceCaptureActivity.CaptureTypes;
            deviceCaptureActivityData.Status = (int) deviceCaptureActivity.Status;

            return deviceCaptureActivityData;
        }
    }
}
