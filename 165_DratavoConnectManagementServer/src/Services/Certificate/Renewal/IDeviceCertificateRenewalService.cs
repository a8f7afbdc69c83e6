/*
 * Declares a disposable service that renews device certificates and can deploy them, plus a
 * delegate used to split renewal work by template.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Certificate.Renewal
{
	/// <summary>
	/// Receives one template id, the devices under that template and a dictionary mapping each
	/// device id to its certificate id. Work is therefore grouped per template rather than per
	/// device.
	/// </summary>
	internal delegate Task CertificateRenewalPerActionSplitHandler(
		int TemplateId,
		IEnumerable<IDevice> Devices,
		Dictionary<int, int> DeviceIdToCertificateIdMapping); 

	public interface IDeviceCertificateRenewalService : IDisposable
	{
		/// <summary>
		/// Separate from construction, so callers must run it before relying on renewal.
		/// </summary>
		void Initialize();
		/// <summary>
		/// The UI entry point adds a deploy switch and a nullable user id. Null means no initiating
		/// user is attached.
		/// </summary>
		Task InvokeRenewAndDeployCertificatesFromUiAsync(ApplicationDbContext context, IEnumerable<int> certIds, bool deploy, int? userId);
		/// <summary>
		/// Takes the same context and certificate ids, but has no deploy flag or user id.
		/// </summary>
		Task InvokeRenewAndDeployCertificatesAsync(ApplicationDbContext context, IEnumerable<int> certIds);
	}
}
