/*
 * Declares a disposable service, started with Run, that processes new-device announcements and
 * keeps a set of internal device ids whose certificates have expired.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	public interface INewDevicesProcessorService : IDisposable
	{
        void Run();

        /// <summary>
        /// Takes no database context, unlike the other processors. The type is qualified to name
        /// the transaction engine's NewDevices message.
        /// </summary>
        Task ProcessNewDevicesAsync(TransactionEngine.Communication.NewDevices newDevices);

        /// <summary>
        /// Adds internal device ids of devices with expired certificates, which the service then
        /// holds for later processing.
        /// </summary>
        void AddExpiredCertificateInternalDeviceIds(IEnumerable<string> expiredCertInternalDeviceIds);
    }
}
