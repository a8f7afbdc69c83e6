/*
 * Maps a SOAP 1.2 WS-Discovery ProbeMatches envelope for XmlSerializer. Envelope holds Header and
 * Body, Body holds the ProbeMatch array, and each match carries its endpoint reference, types,
 * scopes, service addresses and metadata version as raw strings. Element names come from the
 * property names and namespaces from the attributes, so renaming a property changes the element it
 * binds to.
 */
using System.Xml.Serialization;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models
{
    [XmlRoot("Envelope", Namespace = "http://www.w3.org/2003/05/soap-envelope")]
    public class XmlProbeResponse
    {
        [XmlElement(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public Header Header { get; set; }

        [XmlElement(Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public Body Body { get; set; }
    }

    public class Header
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public string MessageId { get; set; }

        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public string RelatesTo { get; set; }

        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public string To { get; set; }

        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public string AppSequence { get; set; }
    }

    public class Body
    {
        /// <summary>
        /// XmlArray makes ProbeMatches the wrapper element; with no XmlArrayItem, its items are
        /// named after the ProbeMatch type.
        /// </summary>
        [XmlArray(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public ProbeMatch[] ProbeMatches { get; set; }
    }

    public class ProbeMatch
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public EndpointReference EndpointReference { get; set; }

        /// <summary>
        /// Types, Scopes and XAddrs stay as white-space-separated strings here; the prober splits
        /// Types and XAddrs and searches Scopes with regular expressions.
        /// </summary>
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public string Types { get; set; }

        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public string Scopes { get; set; }

        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public string XAddrs { get; set; }

        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery")]
        public string MetadataVersion { get; set; }
    }

    /// <summary>
    /// Only the Address child is mapped; XmlSerializer ignores unmapped child elements by default.
    /// </summary>
    public class EndpointReference
    {
        [XmlElement(Namespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing")]
        public string Address { get; set; }
    }
}
