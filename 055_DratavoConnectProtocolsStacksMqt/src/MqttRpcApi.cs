/*
 * API definition for a JSON-RPC-over-MQTT device protocol, holding topics for responses,
 * notifications and presence, plus static lookup tables of alert identifiers and of numeric error
 * codes with their messages. The error maps have the same Dictionary<int, string> shape as
 * MqttRpcMessageDefinition.ErrorCodeMapper. The per-message definitions come through the
 * BaseApiDefinitions base, typed to MqttRpcMessageDefinition.
 */
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    public class MqttRpcApi : BaseApiDefinitions<MqttRpcMessageDefinition>
    {
        public string Description { get; set; } = "Zebra JSON-RPC over MQTT Protocol";

        /// <summary>
        /// The response topic is a template with its own parameter dictionary, in the same
        /// template-plus-params form that MqttDataParser.GetTopic takes.
        /// </summary>
        public string RpcResponseTopicTemplate { get; set; }

        public Dictionary<string, string> RpcResponseTopicParams { get; set; }

        public string RpcNotifcationTopic { get; set; }

        public string ZebraPresenceTopic { get; set; }

        /// <summary>
        /// Static, so one list serves every instance. Some entries are prefixes of others, such as
        /// COUNTRY CODE and COUNTRY CODE ERROR, or MEDIA CARTRIDGE and its three longer forms, so a
        /// lookup must compare whole strings. ALL MESSAGES is listed alongside the specific alerts.
        /// </summary>
        public static List<string> AlertIds { get; } = new()
        {
            "PAPER OUT",
            "RIBBON OUT",
            "HEAD TOO HOT",
            "HEAD COLD",
            "HEAD OPEN",
            "SUPPLY TOO HOT",
            "RIBBON IN",
            "REWIND",
            "CUTTER JAMMED",
            "PRINTER PAUSED",
            "PQ JOB COMPLETED",
            "LABEL READY",
            "HEAD ELEMENT BAD",
            "BASIC RUNTIME",
            "BASIC FORCED",
            "POWER ON",
            "CLEAN PRINTHEAD",
            "MEDIA LOW",
            "RIBBON LOW",
            "REPLACE HEAD",
            "BATTERY LOW",
            "RFID ERROR",
            "COLD START",
            "SGD SET",
            "CSR AVAILABLE",
            "MOTOR OVERTEMP",
            "PRINTHEAD SHUTDOWN",
            "SHUTTING DOWN",
            "RESTARTING",
            "NO READER PRESENT",
            "THERMISTOR FAULT",
            "INVALID HEAD",
            "COUNTRY CODE ERROR",
            "MCR RESULT READY",
            "PMCU DOWNLOAD",
            "RIBBON AUTH ERROR",
            "COUNTRY CODE",
            "BATTERY MISSING",
            "MEDIA CARTRIDGE",
            "MEDIA CARTRIDGE LOAD FAILURE",
            "MEDIA CARTRIDGE EJECT FAILURE",
            "MEDIA CARTRIDGE FORCED EJECT",
            "CLEANING MODE",
            "ODOMETER TRIGGERED",
            "ALL MESSAGES"
        };

        /// <summary>
        /// -32700 and -32600 to -32603 are the JSON-RPC predefined error codes; -32000 and -32001
        /// lie in the JSON-RPC server-error range kept for implementation-defined errors.
        /// </summary>
        public static Dictionary<int, string> RpcErrorCodeMapper { get; } = new()
        {
            { -32600, "Invalid Request" },
            { -32601, "Method not found" },
            { -32602, "Invalid parameters" },
            { -32603, "Internal error" },
            { -32700, "Parse error. Invalid JSON" },
            { -32000, "Invalid request. Exceeded max length of 10 kB" },
            { -32001, "Method not supported" }
        };

        /// <summary>
        /// Keys are not unique across the maps: 1, 50, 51 and 53 to 56 appear both here and in
        /// CertificateErrorCodeMapper with different meanings. The map used has to match the RPC
        /// method whose result is being decoded.
        /// </summary>
        public static Dictionary<int, string> FileAndFirmwareErrorCodeMapper { get; } = new()
        {
            { 1, "System Error" },
            { 50, "Bad firmware download type, pick one of the supported types" },
            { 51, "Bad web address to download from" },
            { 52, "Bad file download digest specified" },
            { 53, "Bad file size specified" },
            { 54, "Bad HTTP header specified" },
            { 55, "Bad certificate authority (CA) specified" },
            { 56, "Bad filename specified" },
            { 70, "The download of the file ran out of time" },
            { 71, "The digest specified does not match the calculated digest of the file received" },
            { 72, "The size specified does not match the calculated size of the file received" },
            { 73, "The file already exists" },
            { 74, "The download received an HTTP error" },
            { 75, "The download received a connection error" },
            { 76, "A file is already being downloaded, only one file can be downloaded at a time" },
            { 77, "Not enough space for file" },
            { 150, "No file is present to apply firmware for" },
            { 151, "The firmware to apply does not match the firmware file downloaded" },
            { 152, "Bad apply firmware digest specified" },
            { 153, "The ability to upgrade firmware has been disabled" },
            { 154, "The firmware version to apply is not correct for the printer" },
            { 155, "A generic firmware download failure" },
            { 156, "A request to apply firmware is already in progress. You cannot apply more than one firmware upgrade at a time." }
        };

        /// <summary>
        /// The codes are sparse; 52 and 66 are absent, as are gaps such as 13 to 49. A lookup for
        /// any of them finds no entry, so callers must handle a miss.
        /// </summary>
        public static Dictionary<int, string> CertificateErrorCodeMapper { get; } = new()
        {
            { 1, "System Error" },
            { 10, "Bad service name string, pick one of the supported services" },
            { 11, "A problem occurred with the CRC when placing a cert over MPF" },
            { 12, "A problem occurred with the file size when placing a cert over MPF" },
            { 50, "Too many CSR requests are being processed" },
            { 51, "Bad JSON formatting" },
            { 53, "Bad common name (CN)" },
            { 54, "Bad key size for the algorithm, pick a supported size" },
            { 55, "Bad curve name, pick a supported name" },
            { 56, "Bad key algorithm type, pick a supported type" },
            { 57, "Bad location" },
            { 58, "Bad state" },
            { 59, "Bad country" },
            { 60, "Bad organization" },
            { 61, "Bad organization unit" },
            { 62, "Bad email" },
            { 63, "Bad subject alternate name" },
            { 64, "Bad digest type, pick a supported digest type" },
            { 65, "The challenge password specified was too large" },
            { 67, "The challenge specified was invalid" },
            { 68, "The customer organization unit was too large" },
            { 69, "The hardware common name was invalid" },
            { 150, "Certificate being placed is formatted incorrectly" },
            { 151, "Certificate being placed using a weak cipher" },
            { 152, "Certificate being placed does not match private key generated" },
            { 153, "Certificate being placed is not valid for time on printer" },

        };
    }
}
