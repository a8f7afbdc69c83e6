using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Takes and processes incoming NewDevices messages.
    /// Notifies Browser about New Devices availability.
    /// Sends discovery-completed flag for protocol adapter instance - is important part of
    /// network discovery process.
    /// </summary>
    public interface INewDevicesProcessorService : IDisposable
    {
        /// <summary>
        /// Starts processing of NewDevices messages.
        /// </summary>
        void Run();

        /// <summary>
        /// Handles one batch of newly discovered devices.
        /// </summary>
        Task ProcessNewDevicesAsync(NewDevices newDevices);

        /// <summary>
        /// Adds information about new expired certs to save
        /// </summary>
        /// <param name="expiredCertInternalDeviceIds">internal device ids of devices with expired certificates</param>
        void AddExpiredCertificateInternalDeviceIds(IEnumerable<string> expiredCertInternalDeviceIds);
    }
}
