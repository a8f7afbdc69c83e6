using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface;
using Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Providers
{
	/// <summary>
	/// Read-only counterpart of the API client provider: lists and looks up clients with decrypted
	/// secrets but cannot add or delete.
	/// </summary>
	public class DefaultReadOnlyApiClientProvider : IReadOnlyApiClientProvider
	{
		#region Properties
		/// <summary>
		/// Gets or sets the API client data provider.
		/// </summary>
		public IApiClientDataProvider DataProvider { get; set; }

		/// <summary>
		/// Gets or sets the RSA key for encrypting secrets.
		/// </summary>
		private IRsaKey RsaKey { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultReadOnlyApiClientProvider" /> class.
		/// </summary>
		/// <param name="rsaKey">The RSA key.</param>
		/// <param name="dataProvider">The API client data provider.</param>
		public DefaultReadOnlyApiClientProvider(IRsaKey rsaKey, IApiClientDataProvider dataProvider)
		{
			// Set properties
			RsaKey = rsaKey;
			DataProvider = dataProvider;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Gets all API clients.
		/// </summary>
		/// <returns>All API clients.</returns>
		public async Task<IEnumerable<ApiClientModel>> GetAllAsync()
		{
			ICollection<ApiClientModel> result = new List<ApiClientModel>();
			var data = await DataProvider.GetAllAsync();
			// A null result from the data provider yields an empty list, never null.
			if (data != null)
			{
				foreach (var apiClient in data)
				{
					result.Add(apiClient.ToModel(RsaKey));
				}
			}
			return result;
		}

		/// <summary>
		/// Gets an API client by client id.
		/// </summary>
		/// <param name="clientId">The client id.</param>
		/// <returns>The API client model.</returns>
		public async Task<ApiClientModel> GetByClientIdAsync(string clientId)
		{
			// Check input
			if (string.IsNullOrEmpty(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			var data = await DataProvider.GetByClientIdAsync(clientId);
			// Empty results map to NotFoundException; more than one match makes Single below
			// throw.
			if (!data.Any())
			{
				throw new NotFoundException();
			}
			return data.Single().ToModel(RsaKey);
		}
		#endregion
	}
}
