/*
 * Builds the error response for a rejected API key, using the unauthorized response code.
 */
using Dratavo.IoT.Simulators.HomeComfort.Models.ResponseModels;

namespace Dratavo.IoT.Simulators.HomeComfort.Services
{
    public class MessageService
    {
        public ErrorMessage UnAuthorized()
        {
            return new ErrorMessage(EnumResponseCode.UnAuthorized, "Invalid apikey: ");
        }
    }
}
