using System;

namespace Dratavo.Connect.SemanticEngine.Conversions.Converters
{
    /// <summary>
    /// Converts a Mqtt SimWifiAuth string (WPA, WPA PSK, WPA2 PSK, LEAP, WPA LEAP, Host Based EAP) to generic WPA or WPA2 types
    /// </summary>
    internal class MqttSimWifiAuthToGenericWifiAuth : Converter
    {
        public MqttSimWifiAuthToGenericWifiAuth(string name) :
            base(name)
        {
        }

        public override object Execute(string[] args)
        {
            if (args == null || args.Length == 0)
                return null;
            string param1 = args[0];
            // Cases without a match leave param1 as the original input.
            switch (param1)
            {
                case "LEAP":
                case "WPA PSK":
                case "WPA LEAP":
                    param1 = "WPA";
                    break;
                case "WPA2 PSK":
                case "Host Based EAP":
                    param1 = "WPA2";
                    break;
            }
            return param1;
        }

    }
}
