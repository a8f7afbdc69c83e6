using System;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Resource consumption to required resource capacity information container.
    /// </summary>
    public class ResourceBasedConsumptionInfo
    {
        /// <summary>
        /// Required resource capacity value.
        /// </summary>
        public int RequiredCapacity { get; private set; }

        /// <summary>
        /// Consumed resource capacity value.
        /// </summary>
        public int ConsumedCapacity { get; private set; }

        /// <summary>
        /// Action scheduling resource identifier.
        /// </summary>
        public ActionSchedulingResourceIds ResourceId { get; }


        /// <summary>
        /// Constructor for <c>ResourceBasedConsumptionInfo</c> class.
        /// </summary>
        /// <param name="resourceId">Action scheduling resource identifier.</param>
        /// <param name="requiredCapacity">Required resource capacity value.</param>
        public ResourceBasedConsumptionInfo(ActionSchedulingResourceIds resourceId, int requiredCapacity)
        {
            ResourceId = resourceId;
            RequiredCapacity = requiredCapacity;
        }

        /// <summary>
        /// Mark required capacity value as consumed.
        /// </summary>
        public void ConsumeCapacity()
        {
            // Consumption is recorded as the full current required value. Calling this again after
            // Detach records the reduced value.
            ConsumedCapacity = RequiredCapacity;
        }

        /// <summary>
        /// Returns instance of <c>ResourceBasedConsumptionInfo</c> class with capacity value
        /// equal to <paramref name="resourceBasedCapacityToSplit"/>.
        /// </summary>
        /// <param name="resourceBasedCapacityToSplit">Required resource capacity value.</param>
        /// <returns>The instance of <c>ResourceBasedConsumptionInfo</c> class.</returns>
        /// <remarks>
        /// Desired value of required capacity is subtracted from value of actual required capacity
        /// but only to the difference can become not less than zero.
        /// </remarks>
        public ResourceBasedConsumptionInfo Detach(int resourceBasedCapacityToSplit)
        {
            // The detached amount is capped at what remains required. For example, with 10
            // required, Detach(4) returns 4 and leaves 6, while Detach(15) returns 10 and leaves
            // 0.
            var consumedRequiredCapacity = Math.Min(resourceBasedCapacityToSplit, RequiredCapacity);
            // The remaining required capacity never goes below zero when the argument is
            // non-negative. A negative argument increases it.
            RequiredCapacity -= consumedRequiredCapacity;
            // The new instance has the same resource and no consumed capacity. ConsumedCapacity on
            // this instance is left unchanged.
            return new(ResourceId, consumedRequiredCapacity);
        }
    }
}
