/*
 * Extends the adapter lookup view with a sequence of protocol instance views passed in alongside
 * the adapter. The base constructor fills the shared fields first.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities
{
    using System.Collections.Generic;
    using Common;
    using DataStructures.SystemComponentEntities;
    using Newtonsoft.Json;
    using System.Text.Json.Serialization;

    public class ProtocolAdapterInfoView : ProtocolAdapterLookupView
    {
        public ProtocolAdapterInfoView()
        {
        }

        public ProtocolAdapterInfoView(ProtocolAdapter protocolAdapter, ProtocolStatus status, IEnumerable<ProtocolInstanceView> protocolInstanceViews)
            : base(protocolAdapter, status)
        {
            // Keeps the caller's sequence as given rather than copying it, so a lazy sequence is
            // enumerated only when it is read or serialized.
            ProtocolInstanceViews = protocolInstanceViews;
        }

        [JsonProperty("protocolInstanceViews")]
        [System.Text.Json.Serialization.JsonPropertyName("protocolInstanceViews")]
        public IEnumerable<ProtocolInstanceView> ProtocolInstanceViews { get; set; }
    }
}
