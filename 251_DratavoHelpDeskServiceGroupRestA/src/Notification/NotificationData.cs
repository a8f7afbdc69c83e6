// The Notification database part (Dratavo.HelpDesk.Service.Notification.Database.Interface) is absent from the corpus;
// this is its row type as the group module's NotificationModelExtensions reads and writes it.
namespace Dratavo.HelpDesk.Service.Notification.Database.Interface
{
    public class NotificationData
    {
        public int NotificationId { get; set; }

        public string Name { get; set; }

        public string EmailTemplateName { get; set; }

        public string IconUri { get; set; }

        public bool IsEnabled { get; set; }
    }
}
