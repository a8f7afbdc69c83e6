/*
 * Holds LwM2M object identifiers, CoAP response codes and port and packet-size limits, and maps
 * CoAP error codes to MessageStatus values. The static constructor fills a lookup table that
 * GetErrorStatus searches on each call.
 */
using System.Linq;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public static class LwConstants
    {
        public const int AclObjectId = 2;
        /// <summary>
        /// CoAP codes pack class and detail into one byte as class times 32 plus detail, so 0x44 is
        /// 2*32+4 = 68, read as 2.04.
        /// </summary>
        public const int Coap204Changed = 0x44;
        public const int Coap201Created = 0x41;
        public const int Coap202Deleted = 0x42;
        public const int Coap205Content = 0x45;
        public const int Coap400BadRequest = 0x80;
        public const int Coap401Unauthorized = 0x81;
        public const int Coap404NotFound = 0x84;
        public const int Coap405MethodNotAllowed = 0x85;
        public const int Coap406NotAcceptable = 0x86;
        public const int Coap409Conflict = 0x89;
        public const int Coap500InternalServerError = 0xA0;
        public const int Coap501NotImplemented = 0xA1;
        public const int Coap503ServiceUnavailable = 0xA3;
        public const int CoapIgnore = 1;
        public const int CoapNoError = 0;
        public const int ConnMonitorObjectId = 4;
        public const int ConnStatsObjectId = 7;
        public const int DeviceObjectId = 3;
        public const int FirmwareUpdateObjectId = 5;
        public const int HumidityObjectId = 3304;
        public const int LocationObjectId = 6;
        public const int LockWipeObjectId = 8;
        public const int MaxPacketSize = 1024;
        public const int SecurityObjectId = 0;
        public const int ServerObjectId = 1;
        public const int SoftUpdateObjectId = 9;
        public const int StandardPort = 5683;
        public const int TemperatureObjectId = 3303;
        /// <summary>
        /// Ordered list of code-to-status pairs holding only the nine error codes added in the
        /// static constructor.
        /// </summary>
        private static readonly TupleList<int, MessageStatus> ErrorTuple = new TupleList<int, MessageStatus>();

        static LwConstants()
        {

            ErrorTuple.Add(Coap404NotFound, MessageStatus.NotFound);
            ErrorTuple.Add(Coap401Unauthorized, MessageStatus.Unauthorized);
            ErrorTuple.Add(Coap405MethodNotAllowed, MessageStatus.MethodNotAllowed);
            // Several codes share a status: 406 and 400 both give BadRequest, and 503 below gives
            // InternalServerError, so the mapping cannot be inverted.
            ErrorTuple.Add(Coap406NotAcceptable, MessageStatus.BadRequest);
            ErrorTuple.Add(Coap400BadRequest, MessageStatus.BadRequest);
            ErrorTuple.Add(Coap409Conflict, MessageStatus.Conflict);
            ErrorTuple.Add(Coap501NotImplemented, MessageStatus.NotImplemented);
            ErrorTuple.Add(Coap500InternalServerError, MessageStatus.InternalServerError);
            ErrorTuple.Add(Coap503ServiceUnavailable, MessageStatus.InternalServerError);
        }

        public static MessageStatus GetErrorStatus(int error)
        {
            // Linear search that returns the first matching pair; a code missing from the table,
            // such as Coap205Content or CoapNoError, makes First throw InvalidOperationException.
            return ErrorTuple.First(t => t.Item1 == error).Item2;
        }

    }
}
