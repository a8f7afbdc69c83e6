namespace Dratavo.HelpDesk.Service.Contracts.Activity
{
    /// <summary>
    /// An entry of a ticket's activity stream.
    /// </summary>
    public class ActivityModel
    {
        public int? ActivityId { get; set; }
    }
}
