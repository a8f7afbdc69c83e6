/*
 * Holds string constants for Epson device-type ids, a JSON path and JSON key names, grouped in
 * nested static classes.
 */
using System.Text.Json.Nodes;

using BlushingPenguin.JsonPath;

using Dratavo.IoT.Protocols.Stacks.Base.RestCustomStateMachines;

namespace Dratavo.IoT.Protocols.Stacks.Rest.StateMachines
{
    internal static class EpsonPaths
    {
        internal static class Device
        {
            public const string EpsonT88V = "epson-pic-t88v-printer";
            public const string EpsonT88VII = "epson-pic-t88vii-printer";
        }
        internal static class JsonPath
        {
            /// <summary>
            /// The recursive-descent path matches an OperationID property at any depth, so the id
            /// is found wherever a response nests it.
            /// </summary>
            public const string OperationId = "$..OperationID";
        }

        /// <summary>
        /// JSON Keys
        /// </summary>
        internal static class Key
        {
            public const string CertificateList = "CertificateList";
            public const string Certificates = "Certificates";
            public const string SerialNumber = "SerialNumber";
            public const string IssuerCN = "IssuerCN";
            public const string Type = "Type";
            public const string Purpose = "Purpose";
            public const string Index = "Index";
        }
    }
}
