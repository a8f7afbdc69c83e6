namespace Dratavo.Connect.Common.ProcessingPriorities
{
    /// <summary>
    /// Define system processing priorities
    /// Zero is reserved and MUST NOT be used 
    /// </summary>
    public enum Priorities : byte
    {
        /// <summary>
        /// Highest priority
        /// </summary>
        Initialization = 1,
        /// <summary>
        /// Lower number means higher priority; zero stays reserved.
        /// </summary>
        Service = 2,
        High = 3,
        Medium = 4,
        Low = 5,
        Maintenance = 6,
    }
}
