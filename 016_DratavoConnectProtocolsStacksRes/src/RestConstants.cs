/*
 * Shared constants for the stack: GUID strings that identify individual protocol definitions, key
 * names, and one port number.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest
{
    /// <summary>
    /// Contains constants which are internal for the stack.
    /// </summary>
    public class RestConstants
    {
        /// <summary>
        /// Ids are upper-case GUID strings. Where they are compared ignoring case, as
        /// PicPeriodicJob does, lower-case forms match too.
        /// </summary>
        public const string FOSCAM = "4E5C3843-72BA-40E9-916F-6B6211C15395";
        public const string HUE = "10C024BF-C6CC-45B0-9F6F-0AF9C22AE1B7";
        public const string HOMECOMFORT = "8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112";
        public const string RING = "44F606EA-DC0A-4105-BED4-02BBE5EA07B0";
        public const string SATO = "E8275217-F953-4635-87CB-6C941BB220AE";
        public const string MOBICONTROL = "5F0A8F73-D537-4924-AE88-BE23C6E274D7";
        public const string HELLA = "6E11604A-3409-475F-A5CC-6C9606EC1AD5";
        public const string BROTHER_DEV_CONDUCTOR = "50A04BA4-CC15-4085-97FB-06B30B2159A1";
        /// <summary>
        /// PicPeriodicJob filters on this same value through its own private constant, so changing
        /// it here does not change that job's filter.
        /// </summary>
        public const string EPSON_PIC = "5FB6B63F-5B77-4027-A09D-632ED4215145";
        public const string HONEYWELL = "604D24C1-3C15-4B85-9081-CC2999191FFB";
        public const string MONNIT = "C6B253A0-70BC-426E-BC8A-98B8D88C7429";
        public const string RESTPRINTERSIM = "B54EEC00-FAEF-4934-AAFF-93AA2840F490";
        public const string HIKVISION = "366D2390-3004-11F0-90A7-0800200C9A66";
        public const string ZEBRA_TCP_PRINTER = "70F1F3CC-FD93-4ADB-87B1-A9186FBDBA0D";
        public const string GENERIC_TCP_PRINTER = "82E49A89-6AAB-4774-8450-6737FE666D26";

        /// <summary>
        /// These key constants are plain strings. ExistingHeadersKey's value keeps the "Key" suffix
        /// and the other two do not, so refer to them by constant rather than retyping them.
        /// </summary>
        public const string ExistingPayloadTextKey = "ExistingPayloadText";
        public const string ExistingHeadersKey = "ExistingHeadersKey";
        public const string PreventPayloadAndHeaderCachingKey = "PreventPayloadAndHeaderCaching";
        /// <summary>
        /// Unlike the other members, this is an int port number, not an id or key.
        /// </summary>
        public const int EpsonPicPort = 8043;
        public const string SubscriberUuid = "SubscriberUuid";
    }
}
