using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Framework.Security.Formats;
using Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface;
using Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Providers
{
	/// <summary>
	/// Provides functionality to manage API clients.
	/// </summary>
	public class DefaultApiClientProvider : IApiClientProvider
	{
		#region Constants
		/// <summary>
		/// Type name constant for API client entities.
		/// </summary>
		public const string ApiClientTypeName = "apiclient";
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the API client data provider.
		/// </summary>
		public IApiClientDataProvider DataProvider { get; set; }

		/// <summary>
		/// Gets or sets the RSA key for encrypting secrets.
		/// </summary>
		private IRsaKey RsaKey { get; set; }

		/// <summary>
		/// Gets or sets the messenger.
		/// </summary>
		private IMessenger Messenger { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultApiClientProvider" /> class.
		/// </summary>
		/// <param name="rsaKey">The RSA key.</param>
		/// <param name="dataProvider">The API client data provider.</param>
		/// <param name="messenger">The messenger.</param>
		public DefaultApiClientProvider(IRsaKey rsaKey, IApiClientDataProvider dataProvider, IMessenger messenger)
		{
			// Set properties
			RsaKey = rsaKey;
			DataProvider = dataProvider;
			Messenger = messenger;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds an API client.
		/// </summary>
		/// <param name="newApiClientModel">New API client.</param>
		/// <param name="identity">The user identity.</param>
		/// <returns>The API client that was created.</returns>
		public async Task<ApiClientModel> AddAsync(ApiClientModel newApiClientModel, IIdentity identity)
		{
			// Check input
			if (newApiClientModel.Name.IsNullOrEmpty())
			{
				// Checked before identity, so a missing name is reported even when the caller is
				// also anonymous.
				throw new ArgumentException("apiClient name is required");
			}
			if (identity == null)
			{
				throw new ArgumentNullException(nameof(identity));
			}

			// Generate secret
			string clientSecret = CustomJwtFormat.GenerateBase64Secret();
			// Format "N" gives 32 hex digits with no dashes, which keeps the ID safe to place in
			// query strings such as the OAuth state.
			string clientId = Guid.NewGuid().ToString("N");

			// Insert data
			newApiClientModel.ClientId = clientId;
			// The plaintext secret stays on the returned model so the caller sees it once; only
			// the encrypted form goes to the database.
			newApiClientModel.ClientSecret = clientSecret;

			var newApiClientData = newApiClientModel.ToData(RsaKey);
			newApiClientData.CreationUserId = identity.GetUserInfoId();

			try
			{
				await DataProvider.InsertAsync(newApiClientData);

				// Invalidate cache
				await Messenger.Publish<object>("ApiClient.Created", new object());
			}
			catch (SqlException e)
			{
				// SQL Server error 2627 is a unique-constraint violation, which here means the
				// client name is already taken; any other SQL error is rethrown unchanged.
				if (e.Number == 2627)
				{
					throw new InvalidInputException("Duplicate client name");
				}
				throw;
			}

			// Create form return
			return newApiClientModel;
		}

		/// <summary>
		/// Deletes an API client from the datastore.
		/// </summary>
		/// <param name="clientId">The API client id.</param>
		public async Task DeleteAsync(string clientId)
		{
			// Unknown client IDs are ignored, so deleting the same ID twice is not an error and
			// publishes nothing the second time.
			var data = (await DataProvider.GetByClientIdAsync(clientId)).FirstOrDefault();
			if (data != null)
			{
				await DataProvider.DeleteAsync(data.Id);

				// Invalidate cache
				await Messenger.Publish<object>("ApiClient.Deleted", new object());
			}
		}

		/// <summary>
		/// Gets all API clients.
		/// </summary>
		/// <returns>All API clients.</returns>
		public async Task<IEnumerable<ApiClientModel>> GetAllAsync()
		{
			// A null result from the data provider yields an empty list, never null.
			ICollection<ApiClientModel> result = new List<ApiClientModel>();
			var data = await DataProvider.GetAllAsync();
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
			// Single below throws if more than one row shares the client ID, so duplicates surface
			// as an exception rather than picking one.
			if (!data.Any())
			{
				throw new NotFoundException();
			}
			return data.Single().ToModel(RsaKey);
		}
		#endregion
	}
}
