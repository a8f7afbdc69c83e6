/*
 * Records a refresh token issued to a user, found by its handle, with an optional link to the API
 * client it was issued through and a creation time.
 */
using System;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class ApiRefreshToken : IDatabaseEntity
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public string RefreshTokenHandle { get; set; } = null!;

        public string? RefreshToken { get; set; }

        public int? ApiClientId { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public virtual ApiClient? ApiClient { get; set; }

        public virtual SecurityUser User { get; set; } = null!;
    }
}
