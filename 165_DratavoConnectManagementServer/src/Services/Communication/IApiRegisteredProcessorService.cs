using System;
using System.Runtime.InteropServices.JavaScript;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Database.ClusterModeDetail;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.AssetComponents;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Java.ClusterSubServices;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Asset.FirmwareUpdate;
using Dratavo.Connect.ManagementServer.Services.AssetRegistration;
using Dratavo.Connect.ManagementServer.Services.Configurations;
using Dratavo.Connect.ManagementServer.Services.Configurations.AppPackages.PackageNotificationResolver;
using Dratavo.Connect.ManagementServer.Services.Fonts;
using Dratavo.Connect.ManagementServer.Services.GooglePlay;
using Dratavo.Connect.ManagementServer.Services.Locations;
using Dratavo.Connect.ManagementServer.Services.Logging;
using Dratavo.Connect.ManagementServer.Services.ManagementFlags;
using Dratavo.Connect.ManagementServer.Services.PropertyStorage;
using Dratavo.Connect.ManagementServer.Services.WhiteBlackList;
using Dratavo.Connect.ManagementServer.Settings;
using Dratavo.Connect.ProtocolDefinitions.Models.DeviceInformation;
using Dratavo.Connect.ProtocolDefinitions.Models.UnknownMessage;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Communication.FileData;
using Dratavo.Connect.ProtocolDefinitions.Models.Constants;
using Dratavo.Connect.ManagementServer.DataStructures.CommunicationComponents;
using Dratavo.Connect.ManagementServer.Services.Communication.ServiceActions;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	/// <summary>
	/// Handles the API registered message that a protocol adapter sends for a protocol instance.
	/// </summary>
	public interface IApiRegisteredProcessorService : IDisposable
	{
        /// <summary>
        /// Call once to start the service before messages arrive.
        /// </summary>
        void Run();
		/// <summary>
		/// Uses the caller's context, which must stay alive until the returned task completes.
		/// </summary>
		Task ProcessApiRegisteredAsync(ApplicationDbContext context, ApiRegistered apiRegistered);
	}
}
