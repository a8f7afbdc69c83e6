/*
 * Describes an API client: a category, an id and secret pair, enable and edit flags, and a login
 * timeout in minutes.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public enum ApiClientCategory
    {
        /// <summary>
        /// Service is pinned to 0, so ClientApp takes 1 by implicit numbering; inserting a member
        /// between them would shift ClientApp's value.
        /// </summary>
        Service = 0,
        ClientApp
    }

    public class ApiClient : IDatabaseEntity, IHasSensitiveData
    {
        public int            Id               { get; set; }

        public string         Description      { get; set; }

        public bool           IsEnabled        { get; set; }

        public string         ClientId         { get; set; }

        public string         ClientSecret     { get; set; }
        public bool           IsEditable       { get; set; }
        public int            LoginTimeoutInMin { get; set; }
        public ApiClientCategory Category { get; set; }
        /// <summary>
        /// MemberwiseClone gives a shallow copy, so ClearSensitiveData on the copy leaves the
        /// original's ClientSecret in place.
        /// </summary>
        public ApiClient Clone() => (ApiClient) MemberwiseClone();

        public void ClearSensitiveData()
        {
            ClientSecret = null;
        }
    }
}
