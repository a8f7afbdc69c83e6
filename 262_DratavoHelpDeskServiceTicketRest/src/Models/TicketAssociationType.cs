namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Models
{
    /// <summary>
    /// Describes a type of association between tickets.
    /// </summary>
    public class TicketAssociationType
    {
        private string _inverseAssociationName;

        /// <summary>
        /// Gets or sets the association name.
        /// </summary>
        public string AssociationName { get; set; }

        /// <summary>
        /// Gets or sets the inverse association name; falls back to the association name when not set.
        /// </summary>
        public string InverseAssociationName
        {
            get
            {
                // A symmetric association needs only AssociationName; setting the inverse back to
                // null restores this fallback.
                return _inverseAssociationName ?? AssociationName;
            }

            set
            {
                _inverseAssociationName = value;
            }
        }
    }
}
