namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Class containing resource capacity value and reference to related capacity wait event.
    /// </summary>
    public class CapacityInfo
    {
        /// <summary>
        /// Flag which indicates if any value related to resource capacity is provided.
        /// </summary>
        public bool CapacityProvided { get; }

        /// <summary>
        /// Locked capacity value.
        /// </summary>
        public long LockedCapacityVolume { get; }

        /// <summary>
        /// Consumed capacity value.
        /// </summary>
        public long ConsumedCapacityTotal { get; }

        /// <summary>
        /// Reference to resource capacity related wait event.
        /// </summary>
        public WaitEventBase WaitEvent { get; }

        /// <summary>
        /// Constructor for <c>CapacityInfo</c> class. Should be used if resource capacity value is provided.
        /// </summary>
        /// <param name="lockedCapacityVolume">Locked capacity value.</param>
        /// <param name="consumedCapacityTotal">Consumed capacity value.</param>
        public CapacityInfo(long lockedCapacityVolume, long consumedCapacityTotal)
        {
            // Marks the instance as holding numeric capacity values. In this case WaitEvent is
            // always null.
            CapacityProvided = true;
            // Both values are stored exactly as given. No check for negative values is made here.
            LockedCapacityVolume = lockedCapacityVolume;
            ConsumedCapacityTotal = consumedCapacityTotal;
        }

        /// <summary>
        /// Constructor for <c>CapacityInfo</c> class. Should be used if resource capacity value is not provided.
        /// </summary>
        /// <param name="waitEvent">Reference to resource capacity related wait event.</param>
        public CapacityInfo(WaitEventBase waitEvent)
        {
            // Marks the instance as carrying no capacity values. The locked and consumed values
            // stay zero, so callers should read WaitEvent instead.
            CapacityProvided = false;
            WaitEvent = waitEvent;
        }
    }
}
