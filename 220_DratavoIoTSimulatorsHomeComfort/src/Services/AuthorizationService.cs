/*
 * Grants authorization for any API key except the one configured bad key.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Services
{
    public class AuthorizationService
    {
        public bool IsAuthorized(string apiKey)
        {
            return !apiKey.Equals(HomeComfortSimulatorInfo.OAuthBadApiKey);
        }
    }
}
