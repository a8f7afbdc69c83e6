/*
 * Turns the return code of a refused MQTT connection into readable text for the connection-failure
 * log.
 */
using System.Reflection;
using log4net;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Dratavo.IoT.Simulators.Mqtt.Printers.Helpers
{
    public static class MqttHelper
    {
        private static readonly string[] ConnectionErrors = new[]
        {
            "Unacceptable protocol version", "Identifier rejected",
            "Server unavailable", "Bad user name or password", "Not authorized"
        };

        private const string ConnectionError = "Connection Refused";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string GetConnectErrorMsg(byte status)
        {
            // Codes 1 to 5 index the array at status - 1, so 4 gives "Connection Refused, Bad user
            // name or password"; 0 or anything above 5 yields only the generic prefix.
            if (status >= 1 && status <= ConnectionErrors.Length)
            {
                return ConnectionError + ", " + ConnectionErrors[status - 1];
            }
            return ConnectionError;
        }
    }
}
