/*
 * Settings for the PIC periodic job, with defaults for the period, concurrency and discovery
 * delay.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class PicPeriodicJobSettings
    {
        public static PicPeriodicJobSettings Default { get; } = new PicPeriodicJobSettings();

        public string ProtocolsToProcess { get; set; }

        public int JobPeriodSec { get; set; } = 3600;

        /// <summary>
        /// When null, the job stays deactivated.
        /// </summary>
        public bool? Deactivated { get; set; }

        /// <summary>
        /// When true, JobPeriodSec may go below 300.
        /// </summary>
        public bool? Debug { get; set; }

        public int MaxConcurrentConnections { get; set; } = 5;

        public int DiscoveryStepDelaySec { get; set; } = 300;
    }
}
