/*
 * Response body that pairs a response code with its message text.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models.ResponseModels
{
    public class ErrorMessage
    {
        public ErrorMessage(EnumResponseCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public EnumResponseCode Code { get; set; }

        public string Message { get; set; }
    }
}
