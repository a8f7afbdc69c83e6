/*
 * Connects the management server to the external notification service through
 * IDratavoNotificationServiceClient. Each call first builds request data from the stored product
 * information and the enabled license, and throws when either is missing. Dismissing an
 * announcement sends feedback and turns a client failure into an InvalidArgumentException.
 * Fetching notifications first checks that the user exists, then converts each received
 * notification into a view by its kind, and turns fetch failures into an empty list.
 * NotificationServiceRequestData carries the installation id, registration code and version
 * between these steps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.NotificationServiceViews;
using Dratavo.Connect.RalroFen.Notifications;
using Dratavo.NotificationService.Api.Contracts;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class NotificationService : INotificationService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public NotificationService(IDratavoNotificationServiceClient serviceClient,
            ILicenseDatabaseService licenseDatabaseService, ISecurityService securityService)
        {
            ServiceClient = serviceClient;
            LicenseDatabaseService = licenseDatabaseService;
            SecurityService = securityService;
        }

        private ILicenseDatabaseService LicenseDatabaseService { get; }

        private ISecurityService SecurityService { get; }
        
        private IDratavoNotificationServiceClient ServiceClient { get; }

        /// <summary>
        /// Sends feedback marking the given announcement as dismissed.
        /// </summary>
        public void DismissPublicAnnouncement(ApplicationDbContext context, string notificationId)
        {
            var feedback = new PublicAnnouncementFeedback
            {
                Kind = NotificationFeedbackKind.PublicAnnouncementFeedback,
                WasDismissed = true
            };
            
            // Built outside the try block, so missing product information or a missing license
            // raises its own exception unchanged instead of the wrapped one below.
            var requestData = GetNotificationServiceRequestData(context);

            try
            {
                ServiceClient.SendFeedback(notificationId, feedback, requestData.InstallationId, requestData.RegistrationCode, requestData.VersionString);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not send dismiss feedback to notification service");
                // A client failure is logged with its exception and rethrown as
                // InvalidArgumentException with the notification error code, keeping the caught
                // exception as the inner one.
                throw new InvalidArgumentException(ErrorCode.NotificationServiceCouldntDismissNotification, "requestData", "Could not send dismiss feedback to notification service", ex);
            }
        }

        public async Task<List<NotificationView>> GetNotifications(ApplicationDbContext context, int userId)
        {
            Log.Debug($"Fetching notifications from DRATAVO services");
            
            // Request data is built before the user check, so a missing license fails the call
            // even for a valid user, and these exceptions are not caught here.
            var requestData = GetNotificationServiceRequestData(context);
            try
            {
                // Serves only to check that the user exists: the result is discarded, and only
                // EntityNotFoundException becomes an InvalidArgumentException while other errors
                // propagate.
                await SecurityService.GetUserByUserId(context, userId).ConfigureAwait(false);
            }
            catch (EntityNotFoundException exception)
            {
                Log.Error("Invalid user Id entered");
                throw new InvalidArgumentException(ErrorCode.UserInvalidUserId, "userId", "Invalid user Id entered", exception);
            }
            
            try
            {
                var notifications = await ServiceClient.GetNotificationsAsync(userId.ToString(), requestData.InstallationId, requestData.RegistrationCode, requestData.VersionString).ConfigureAwait(false);
            
                // A null result is treated as an unreachable endpoint and gives an empty list
                // instead of an error.
                if (notifications == null)
                {
                    Log.Warning($"Failed to get notifications from DRATAVO services: Unable to reach the DRATAVO services endpoint");
                    return new List<NotificationView>();
                }
            
                Log.Information("Retrieved {NotificationsLength} notifications from DRATAVO services", notifications.Length);

                // Capacity matches the received count, but unknown kinds are skipped, so the list
                // can be shorter; for example, 3 received with one unknown kind gives 2 views.
                var notificationsList = new List<NotificationView>(notifications.Length);
                foreach (var notification in notifications)
                {
                    switch (notification.Kind)
                    {
                        case NotificationKind.PublicAnnouncement:
                            // The cast relies on Kind matching the concrete type; a mismatch
                            // throws and is handled by the catch below.
                            notificationsList.Add(new PublicAnnouncementView((PublicAnnouncement)notification));
                            break;
                        case NotificationKind.NetPromoterScoreQuestionary:
                            notificationsList.Add(new NetPromoterScoreQuestionnaireView((NetPromoterScoreQuestionary)notification));
                            break;
                        default:
                            Log.Warning("Unknown notification kind: {NotificationKind}", notification.Kind);
                            break;
                    }
                }

                return notificationsList;
            }
            catch (Exception ex)
            {
                // Any failure inside the try, including the client call and view building, is
                // logged and yields an empty list, so callers get the same result as when there
                // are no notifications.
                Log.Error(ex, "Failed to get notifications from DRATAVO services");
                return new List<NotificationView>();   
            }
            
        }

        /// <summary>
        /// Reads product information first, then the enabled license; the version and installation
        /// id come from the product information, and the registration code is the license key.
        /// </summary>
        private NotificationServiceRequestData GetNotificationServiceRequestData(ApplicationDbContext context)
        {
            var result = new NotificationServiceRequestData();
            var productInformation = LicenseDatabaseService.GetProductInformation(context);
            if (productInformation == null)
            {
                Log.Error($"Could not find product information");
                throw new InvalidStateException(ErrorCode.NotFoundProductInformation);
            }

            result.VersionString = productInformation.ProductVersion;
            result.InstallationId = productInformation.InstallationId;

            License license = LicenseDatabaseService.GetEnabledLicenseInfo(context);
            if (license == null)
            {
                Log.Error("No enabled license");
                throw new InvalidLicenseException(ErrorCode.InvalidLicense);
            }

            result.RegistrationCode = license.Key;

            return result;
        }
    }

    /// <summary>
    /// Plain holder for the three values that each notification service call sends along with its
    /// request.
    /// </summary>
    public class NotificationServiceRequestData
    {
        public string InstallationId { get; set; }
        public string RegistrationCode { get; set; }
        public string VersionString { get; set; }
    }
}
