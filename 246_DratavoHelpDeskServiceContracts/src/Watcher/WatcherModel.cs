namespace Dratavo.HelpDesk.Service.Contracts.Watcher
{
    /// <summary>
    /// A user watching an element (for example a ticket); no id before it is stored.
    /// </summary>
    public class WatcherModel
    {
        public int? WatcherId { get; set; }

        public int UserInfoId { get; set; }

        public string ElementId { get; set; }

        public string ElementType { get; set; }
    }
}
