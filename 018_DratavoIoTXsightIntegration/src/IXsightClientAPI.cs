/*
 * Defines the calls for XSight tickets: configure credentials, trusted root, API base and default
 * group, then fetch a token, create device tickets, search tickets per device, and submit status
 * changes. SetConfig must come first, because the other calls rely on its values.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.XsightIntegration {
    public interface IXsightClientAPI {
        void SetConfig(string username, string password, string clientid, string secret, X509Certificate2? trustedRoot, string restApiBase, int defaultGroupId);
        Task TestGetToken();
        Task<string> CreateTicket(string title, string description, string priority, string method, Guid reporterPublicId, string status, IEnumerable<string> deviceIds);
        Task<TicketSearchResult> SearchTicketsByDevice(string deviceId, string searchText, string sortProperty, bool sortAsc, int? skip, int? take);
        Task SetTicketStatus(string ticketId, string status);
    }
}
