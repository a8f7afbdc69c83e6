/*
 * Turns an MQTT CONNACK return code into a readable refusal message for logging when a broker
 * rejects a connection.
 */
using log4net;
using System;

namespace Dratavo.IoT.Simulators.Mqtt.Sensors.Helpers
{
    public static class MqttHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly String[] ConnectionErrors ={
            "Unacceptable protocol version", "Identifier rejected",
            "Server unavailable","Bad user name or password", "Not authorized"
        };
        private const string ConnectionError = "Connection Refused";

        public static string GetConnectErrorMsg(byte status)
        {
            // Codes 1 to 5 map to array indexes 0 to 4, so status 4 gives "Connection Refused, Bad
            // user name or password"; 0 or anything above 5 returns only the bare prefix.
            if (status >= 1 && status <= ConnectionErrors.Length)
            {
                return ConnectionError + ", " + ConnectionErrors[status - 1];
            }
            return ConnectionError;
        }

    }
}
