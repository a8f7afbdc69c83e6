/*
 * Stores one refresh token issued to a user, with its handle, creation time and an optional API
 * client. UserId and ApiClientId are the keys behind the User and ApiClient navigation properties.
 */
using System;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class ApiRefreshToken : IDatabaseEntity
    {
        public int                            Id                                       { get; set; }
        public int                            UserId                                   { get; set; }
        public string                         RefreshTokenHandle                       { get; set; }
        public string                         RefreshToken                             { get; set; }
        /// <summary>
        /// Null when the token is tied to no ApiClient; the ApiClient navigation then stays empty.
        /// </summary>
        public int?                           ApiClientId                              { get; set; }
        public DateTimeOffset                 CreationDate                             { get; set; }

        public virtual ApiClient              ApiClient                                { get; set; }
        public virtual SecurityUser           User                                     { get; set; }
    }
}
