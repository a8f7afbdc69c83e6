/*
 * String constants shared by the Epson certificate flow, grouped into nested static classes by
 * role: device identifier strings, a JSONPath expression and JSON property names.
 */
using System.Text.Json.Nodes;

using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;

namespace Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;

/// <summary>
/// Centralized path definitions for the Epson state machine.
/// </summary>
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
        /// The recursive-descent operator ".." matches an OperationID property at any depth of the
        /// document, not only at the root.
        /// </summary>
        public const string OperationId = "$..OperationID";
    }

    /// <summary>
    /// Property names as spelled in the JSON, case included.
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
