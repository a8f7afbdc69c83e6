using Dratavo.HelpDesk.Service.Contracts.Notification;
using Dratavo.HelpDesk.Service.Notification.Database.Interface;
using System;

namespace Dratavo.HelpDesk.Service.Group.RestApi.Models
{
    /// <summary>
    /// Maps notification settings between the database form (NotificationData) and the client form
    /// (NotificationModel); both directions copy the same five fields, so a field added to one type
    /// must be added to both methods or it is dropped on the round trip.
    /// </summary>
    public static class NotificationModelExtensions
    {
        /// <summary>
        /// Notification extension method
        /// </summary>
        /// <param name="notificationData">The notification event source.</param>
        /// <returns>notification model</returns>
        /// <exception cref="ArgumentNullException">Throws ArgumentNullException when the notification  is null</exception>
        public static NotificationModel ToModel(this NotificationData notificationData)
        {
            // Refusing null here makes a missing setting fail at the conversion instead of later
            // as a NullReferenceException on a property read.
            if (notificationData == null)
            {
                throw new ArgumentNullException("notificationData");
            }

            // Values are assigned directly, so a null name, template name or icon address passes
            // through unchanged.
            return new NotificationModel
            {
                NotificationId = notificationData.NotificationId,
                Name = notificationData.Name,
                EmailTemplateName = notificationData.EmailTemplateName,
                IconUri = notificationData.IconUri,
                IsEnabled = notificationData.IsEnabled
            };
        }

        /// <summary>
        /// NotificationData extension method
        /// </summary>
        /// <param name="notificationModel">The notification event source.</param>
        /// <returns>notification data</returns>
        /// <exception cref="ArgumentNullException">Throws ArgumentNullException when the notification model is null</exception>
        public static NotificationData ToData(this NotificationModel notificationModel)
        {
            // Same null rule as ToModel, so a missing model is refused in either direction.
            if (notificationModel == null)
            {
                throw new ArgumentNullException("notificationModel");
            }

            return new NotificationData
            {
                NotificationId = notificationModel.NotificationId,
                Name = notificationModel.Name,
                IsEnabled = notificationModel.IsEnabled,
                EmailTemplateName = notificationModel.EmailTemplateName,
                IconUri = notificationModel.IconUri
            };
        }
    }
}
