namespace Dratavo.Utilities.Networking.ServiceModel
{
    using System;

    /// <summary>
    /// Service Send/Receive Options
    /// </summary>
    [Serializable]
    [Flags]
    public enum ServiceConfigurationOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Secure
        /// </summary>
        Secure = 1,

        /// <summary>
        /// RestfufllWebService
        /// </summary>
        Restful = 2,

        /// <summary>
        /// Enable Large message support
        /// </summary>
        LargeMessageSupport = 4
    }
}
