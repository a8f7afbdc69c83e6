/*
 * Holds process-wide simulator values: constants for the rejected API key, the supported device
 * type names, a sample address and token response fields, plus settable static strings that any
 * code in the process can read or assign at run time.
 */
namespace Dratavo.IoT.Simulators.HomeComfort
{
    public static class HomeComfortSimulatorInfo
    {
        /// <summary>
        /// AuthorizationService rejects exactly this key and accepts any other.
        /// </summary>
        public const string OAuthBadApiKey = "BADAPIKEY";
        public const string SupportThermostatType = "thermostats";
        public const string SupportLeakDetectorType = "waterLeakDetectors";

        /// <summary>
        /// These static properties are never initialized here, so they stay null until something
        /// assigns them.
        /// </summary>
        public static string CallBackState { get; set; }
        public static string ThermostatUrl { get; set; }
        public static string MSPort { get; set; }
        public static string MSCallBackEndPoint { get; set; }
        public static string MSCallBackUrl { get; set; }

        public const string StreetAddress = "100 Sample Road";
        public const string City = "Springfield";
        public const string State = "Ontario";
        public const string Country = "Canada";
        public const string Zipcode = "A1A 1A1";
        public const string CallBackCode = "<CALLBACK_CODE>";
        public const string AccessToken = "<ACCESS_TOKEN>";
        public const string RefreshToken = "<REFRESH_TOKEN>";
        public const int ExpiresIn = 599;
    }
}
