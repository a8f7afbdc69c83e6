/*
 * Immutable pair of HTTP and HTTPS port numbers that ServiceConfiguration picks between by its
 * Secure flag. The port values are not range-checked.
 */
using System;

namespace Dratavo.Utilities.Networking.ServiceModel
{
    [Serializable]
    public sealed class ServicePortConfiguration
    {
        #region Fields

        /// <summary>
        /// One shared instance with the standard ports 80 and 443. Because the class has no setters
        /// outside the constructor, sharing it cannot leak changes.
        /// </summary>
        private static readonly ServicePortConfiguration DefaultField = new ServicePortConfiguration(80, 443);

        #endregion

        #region Constructors

        public ServicePortConfiguration(int insecurePort, int securePort)
        {
            InsecurePort = insecurePort;
            SecurePort = securePort;
        }

        #endregion

        #region Properties

        public static ServicePortConfiguration Default
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return DefaultField; }
        }

        public int InsecurePort { get; private set; }

        public int SecurePort { get; private set; }

        #endregion
    }
}
