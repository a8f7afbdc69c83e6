/*
 * Keeps the cluster manager passed to Init in a static, assembly-internal property, which stays
 * null until Init runs.
 */
using Dratavo.IoT.TransactionEngine.MessageHandlers;

namespace Dratavo.IoT.TransactionEngine
{
    public class TEAvailableMSServices
    {
        public static void Init(IPAClusterManager paClusterManager)
        {
            PAClusterManager = paClusterManager;
        }

        internal static IPAClusterManager PAClusterManager { get; private set; }
    }
}
