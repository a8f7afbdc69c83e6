/*
 * Plain data holders, marked serializable, for debug settings: a security token and two filter
 * sets, each with common, inbound and outbound filter strings.
 */
using System;
using System.Xml.Serialization;

namespace Dratavo.Comm.Protocol
{
    [Serializable]
    internal sealed class CommDebugConfig
    {
        public string SecurityToken { get; set; }

        public DomainFilters CommFilter { get; set; }

        public DomainFilters PocketCommFilter { get; set; }
    }

    [Serializable]
    internal sealed class DomainFilters
    {
        public string Common { get; set; }

        public string Inbound { get; set; }

        public string Outbound { get; set; }
    }
}
