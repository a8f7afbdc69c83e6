using System.Threading;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// The class represents simple synchronization component which is limiting
    /// concurrently executed certificates generation operations.
    /// </summary>
    /// <remarks>
    /// The component is not thread safe.
    /// It is supposed that synchronized methods of <see cref="QueuesSynchronizationContext"/>
    /// will be used for invoking its methods.
    /// </remarks>
    public class CertificateGenerationWorkerLimiter
    {
        private long certificateGenerationsInProgress;
        private long threshold;
        private ActionSchedulerTeleHub teleHub;
        private QueuesSynchronizationContext synchronizationContext;

        /// <summary>
        /// Gets number of the operations of certificates generation which are being in progress.
        /// </summary>
        public int CertificateGenerationsInProgress => (int) Interlocked.Read(ref certificateGenerationsInProgress);

        /// <summary>
        /// Gets number which is used an upper bound for number of concurrently executed
        /// certificate generation operations.
        /// </summary>
        public int CertificateGenerationsThreshold => (int)threshold;


        /// <summary>
        /// The threshold is not validated. A value of zero or less makes
        /// CanStartCertificateGeneration always return false.
        /// </summary>
        public CertificateGenerationWorkerLimiter(long threshold, QueuesSynchronizationContext synchronizationContext, ActionSchedulerTeleHub teleHub)
        {
            this.threshold = threshold;
            this.synchronizationContext = synchronizationContext;
            this.teleHub = teleHub;
        }

        /// <summary>
        /// Checks if certificate generations limit is not achieved yet.
        /// </summary>
        public bool CanStartCertificateGeneration()
        {
            // This reads the count without reserving a slot. A check followed by a start is only
            // consistent when both run under the same synchronization context.
            return threshold > Interlocked.Read(ref certificateGenerationsInProgress);
        }

        /// <summary>
        /// Starts certificate generation operations. Increases number of performed operations by 1
        /// and subscribes its operation results with the processing completed event of corresponded action container.
        /// </summary>
        /// <param name="conainer">An instance of corresponded action container.</param>
        public void StartCertificateGeneration(ActionQueueContainer conainer)
        {
            // The counter is raised before tracking begins, so the completion handler's decrement
            // always has a matching increment.
            var certificateGenerationsInProgress = Interlocked.Increment(ref this.certificateGenerationsInProgress);
            // The telemetry hub is optional. When it is null, only the counter changes.
            teleHub?.SetCertificateGenerationsInProgress((int)certificateGenerationsInProgress);
            // The handler runs once the container finishes processing, and it frees the slot taken
            // here.
            conainer.StartProcessingTracking(OperationConpletedHandler);
        }

        private void OperationConpletedHandler(ActionQueueContainer conainer)
        {
            // This frees the slot taken in StartCertificateGeneration.
            var certificateGenerationsInProgress = Interlocked.Decrement(ref this.certificateGenerationsInProgress);
            teleHub?.SetCertificateGenerationsInProgress((int)certificateGenerationsInProgress);
            // Wakes queues that may have been waiting for a free generation slot.
            synchronizationContext.UnlockWaitEvent();
        }
    }
}
