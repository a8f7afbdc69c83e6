/*
 * Runs the process as a Windows service.
 */
using System.ServiceProcess;

namespace Dratavo.HelpDesk.Hosting.Service
{
    public static class Program
    {
        private static void Main()
        {
            // Blocks until the service stops.
            ServiceBase.Run(new WindowsService());
        }
    }
}
