using System;
using System.Threading.Tasks;
using Dratavo.Connect.RalroFen.Notifications;
using Dratavo.NotificationService.Api.Contracts;
using Xunit;

namespace Dratavo.Connect.RalroFen.Tests
{
    public class NotificationTests
    {
        [Fact]
        public async Task Notifications_are_fetched_from_the_service_as_this_installation()
        {
            // The array carries Kind as a discriminator, so the client can return the concrete
            // PublicAnnouncement type for each element.
            const string json = "[{\"Kind\":\"PublicAnnouncement\",\"Id\":\"n-1\",\"AnnouncementTitle\":\"Maintenance\",\"AnnouncementText\":\"Tonight\",\"FollowUpUri\":\"https://example.invalid/\",\"FollowUpText\":\"More\",\"CanBeDissmissed\":true}]";
            using var server = new LocalHttpServer(200, "application/json", json);
            var client = new DratavoNotificationServiceClient(server.Address);

            var notifications = await client.GetNotificationsAsync("7", "inst-1", "RC-1", "2025.1.0");

            var announcement = Assert.IsType<PublicAnnouncement>(Assert.Single(notifications));
            Assert.Equal("Maintenance", announcement.AnnouncementTitle);
            // The installation id and the second argument go out as Basic credentials
            // "inst-1:RC-1", ASCII-encoded, not as query parameters.
            Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("inst-1:RC-1")), server.LastAuthorization);
            Assert.Contains("productName=Connect", server.LastUrl.Query);
            // The first argument of GetNotificationsAsync is sent as userName.
            Assert.Contains("userName=7", server.LastUrl.Query);
        }

        [Fact]
        public void Notification_reads_with_default_json_options_and_keeps_its_kind()
        {
            const string json = "{\"Kind\":\"PublicAnnouncement\",\"Id\":\"n-1\",\"AnnouncementTitle\":\"Maintenance\"}";

            // Deserialize is called with no options, so Notification must resolve its concrete
            // type from "Kind" by itself.
            var notification = System.Text.Json.JsonSerializer.Deserialize<Notification>(json);

            Assert.IsType<PublicAnnouncement>(notification);
            Assert.Equal(NotificationKind.PublicAnnouncement, notification.Kind);
        }

        [Fact]
        public void Feedback_is_posted_for_the_notification_and_blank_installation_data_is_rejected()
        {
            using var server = new LocalHttpServer(204, "application/json", "");
            var client = new DratavoNotificationServiceClient(server.Address);

            client.SendFeedback("n-1", new PublicAnnouncementFeedback(), "inst-1", "RC-1", "2025.1.0");

            Assert.Equal("POST", server.LastMethod);
            Assert.EndsWith("/notifications/n-1/feedback", server.LastUrl.AbsolutePath);
            Assert.Contains("PublicAnnouncementFeedback", server.LastBody);
            // Whitespace counts as blank: an installation id of " " is enough to throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => client.SendFeedback("n-1", new PublicAnnouncementFeedback(), " ", "RC-1", "2025.1.0"));
        }
    }
}
