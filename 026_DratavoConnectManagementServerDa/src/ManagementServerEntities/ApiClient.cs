/*
 * Holds an API client's stored settings, including its secret, with a way to copy the object and
 * blank the secret.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Common;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class ApiClient : IDatabaseEntity, IHasSensitiveData
    {
        public int Id { get; set; }
        public string Description { get; set; } = null!;
        public bool IsEnabled { get; set; }
        public string ClientId { get; set; } = null!;
        public string? ClientSecret { get; set; }
        public bool IsEditable { get; set; }
        public int LoginTimeoutInMin { get; set; }
        public ApiClientCategory Category { get; set; }

        /// <summary>
        /// Makes a shallow copy with MemberwiseClone. Strings are shared, but clearing ClientSecret
        /// on the copy leaves the original's value in place.
        /// </summary>
        public ApiClient Clone()
        {
            return (ApiClient)MemberwiseClone();
        }
        
        public void ClearSensitiveData()
        {
            ClientSecret = null;
        }
    }
}
