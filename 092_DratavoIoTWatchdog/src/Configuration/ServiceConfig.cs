/*
 * One configured entry: a service name and the computer it runs on.
 */
namespace Dratavo.IoT.Watchdog.Configuration
{
    class ServiceConfig
    {
        public string ServiceName { get; set; }
        public string ComputerName { get; set; }
    }
}
