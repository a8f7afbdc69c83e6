/*
 * Maps an attachment activity between its database record and its REST model. ToModel takes the
 * shared activity fields from an already converted general ActivityModel and adds the four file
 * fields. ToData writes only the id and the file fields, so the shared fields are not part of the
 * attachment record.
 */
using System;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Framework.Core;



namespace Dratavo.HelpDesk.Service.Activity.RestApi.Models
{
    public static class AttachmentActivityModelExtensions
    {
        public static AttachmentActivityModel ToModel(this AttachmentActivityData attachmentActivity, ActivityModel generalActivity)
        {
            if (attachmentActivity == null)
            {
                throw new ArgumentNullException("attachmentActivity");
            }

            var attachmentActivityModel = new AttachmentActivityModel();
            // generalActivity supplies the shared fields and is not null-checked here. The file
            // fields are assigned after it.
            attachmentActivityModel.SetValues(generalActivity);
            attachmentActivityModel.FileId = attachmentActivity.FileId;
            attachmentActivityModel.FileName = attachmentActivity.FileName;
            attachmentActivityModel.FileSize = attachmentActivity.FileSize;
            attachmentActivityModel.DisplayName = attachmentActivity.DisplayName;

            return attachmentActivityModel;
        }

        public static AttachmentActivityData ToData(this AttachmentActivityModel attachmentActivity)
        {
            if (attachmentActivity == null)
            {
                throw new ArgumentNullException("attachmentActivity");
            }

            // ActivityId.Value throws InvalidOperationException when the id is null, so the
            // activity must already have an id. This differs from ActivityModelExtensions.ToData,
            // which falls back to -1.
            var attachmentActivityData = new AttachmentActivityData
            {
                ActivityId = attachmentActivity.ActivityId.Value,
                FileId = attachmentActivity.FileId,
                FileName = attachmentActivity.FileName,
                FileSize = attachmentActivity.FileSize,
                DisplayName = attachmentActivity.DisplayName
            };

            return attachmentActivityData;
        }
    }
}
