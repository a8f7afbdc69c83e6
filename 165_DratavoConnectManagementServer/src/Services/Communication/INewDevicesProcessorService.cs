using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CacheCow.Client;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.ConfigOptions_SoftWipePackage;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.AdditionalStatusIndicatorTypes;
using Dratavo.Connect.ManagementServer.Services.CertificateManagement.AdminCertificate;
using Dratavo.Connect.ManagementServer.Services.Enrollment;
using Dratavo.Connect.ManagementServer.Services.Http;
using Dratavo.Connect.ManagementServer.DataStructures.AssetComponents;
using Dratavo.Connect.ManagementServer.Services.AssetRegistration;
using Dratavo.Connect.ManagementServer.Services.CertificateManagement.RegistrationCertificate;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Settings;
using Dratavo.Connect.ManagementServer.Services.Asset.WindowsMdmDefaultSettingsProfile;
using Dratavo.Connect.ManagementServer.WebEntities.Android.DefaultProfile;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.ManagementServer.Services.GooglePlay;
using Dratavo.Connect.ManagementServer.DataStructures.SecurityComponents;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.WebEntities.Devices.Enrollment;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	/// <summary>
	/// Handles new device reports from protocol adapters.
	/// </summary>
	public interface INewDevicesProcessorService : IDisposable
	{
        void Run();

        /// <summary>
        /// Takes no database context, unlike the other processors in this namespace.
        /// </summary>
        Task ProcessNewDevicesAsync(TransactionEngine.Communication.NewDevices newDevices);

        /// <summary>
        /// Takes the internal ids of devices whose certificates have expired.
        /// </summary>
        void AddExpiredCertificateInternalDeviceIds(IEnumerable<string> expiredCertInternalDeviceIds);
    }
}
