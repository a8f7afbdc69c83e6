namespace Dratavo.HelpDesk.Service.Contracts.Notification
{
    /// <summary>
    /// A notification setting as clients see it.
    /// </summary>
    public class NotificationModel
    {
        public int NotificationId { get; set; }

        public string Name { get; set; }

        public string EmailTemplateName { get; set; }

        public string IconUri { get; set; }

        public bool IsEnabled { get; set; }
    }
}
