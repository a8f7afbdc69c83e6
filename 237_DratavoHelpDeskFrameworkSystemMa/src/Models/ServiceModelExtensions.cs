using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.Client.Models;
using System;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Models
{
	/// <summary>
	/// Provides utility methods for services (conversions).
	/// </summary>
	public static class ServiceModelExtensions
	{
		#region Public Methods
		/// <summary>
		/// Converts a ServiceHost to a ServiceModel.
		/// </summary>
		/// <param name="serviceHost">The service host.</param>
		/// <returns>The service model.</returns>
		public static ServiceModel ToModel(this IServiceHost serviceHost)
		{
			// Check input
			if (serviceHost == null)
			{
				// Status is exposed as its enum name string, such as the value's ToString output.
				throw new ArgumentNullException(nameof(serviceHost));
			}
			return new ServiceModel()
			{
				ServiceId = serviceHost.Name,
				ServiceStatus = serviceHost.Status.ToString(),
				ServiceUri = serviceHost.ServiceUri,
				HasPublicApi = serviceHost.HasPublicApi
			};
		}
		#endregion
	}
}
