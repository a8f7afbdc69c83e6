using Dratavo.IoT.Common.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// Contains initialization statuses of protocols for a <see cref="ProtocolAdapter"/>.
    /// Keys represent the Ids in <see cref="ProtocolDefinition"/> while values represent <see cref="ProtocolAdapterProtocolInitializationStatus"/>.
    /// </summary>
    public class ProtocolAdapterInitializationStatus
    {
        /// <summary>
        /// The Id of the <see cref="ProtocolAdapter"/> whose protocols initialization statuses are being handled by this instance.
        /// </summary>
        public int ProtocolAdapterId { get; }

        /// <summary>
        /// Keys represent a combination of (<see cref="ProtocolDefinition.Id"/> | (<see cref="ProtocolAdapter.Id"/> &lt;&lt; 16)).
        /// Values represent the <see cref="ProtocolAdapterProtocolInitializationStatus"/> itself.
        /// </summary>
        public Dictionary<int, ProtocolAdapterProtocolInitializationStatus> ProtocolsInitializedStatuses { get; } = new();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="protocolAdapterId"></param>
        public ProtocolAdapterInitializationStatus(int protocolAdapterId)
        {
            // Only the adapter id is set here; the dictionary starts empty and is filled by
            // callers. AllProtocolsAreInitialized returns true while it is empty, since All over
            // no values is true, so an adapter with no registered protocols counts as fully
            // initialized. Keys combine protocol and adapter ids, for example protocol 5 on
            // adapter 3 gives 5 | (3 << 16) = 196613.
            ProtocolAdapterId = protocolAdapterId;
        }

        /// <summary>
        /// Returns if all registered protocols are initialized.
        /// </summary>
        /// <returns></returns>
        public bool AllProtocolsAreInitialized()
            => ProtocolsInitializedStatuses.Values.All(status => status == ProtocolAdapterProtocolInitializationStatus.Success);

        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
            => $"[PaId={this.ProtocolAdapterId} ProtocolsInitializedStatuses={DictionaryExtensions.ToString(this.ProtocolsInitializedStatuses)}]";
    }
}
