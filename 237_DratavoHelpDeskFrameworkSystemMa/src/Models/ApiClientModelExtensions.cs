using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface;
using System;
using System.Security;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Models
{
	/// <summary>
	/// Provides utility methods for API clients (conversions).
	/// </summary>
	public static class ApiClientModelExtensions
	{
		#region Public Methods
		/// <summary>
		/// Converts an ApiClientData to an API client model.
		/// </summary>
		/// <param name="apiClientData">The API client data.</param>
		/// <param name="rsaKey">The RSA key.</param>
		/// <returns>The API client model.</returns>
		public static ApiClientModel ToModel(this ApiClientData apiClientData, IRsaKey rsaKey)
		{
			// Check input
			if(apiClientData == null)
			{
				throw new ArgumentNullException(nameof(apiClientData));
			}
			if(rsaKey == null)
			{
				throw new ArgumentNullException(nameof(rsaKey));
			}

			// Decrypt client secret
			string clientSecret = null;
			// An empty or null stored secret maps to a null model secret with no decryption
			// attempt.
			if (!apiClientData.ClientSecret.IsNullOrEmpty())
			{
				// Decryption failure is raised as SecurityException rather than returning a model
				// with a missing secret.
				if (!rsaKey.TryDecrypt64(apiClientData.ClientSecret, out clientSecret))
				{
					throw new SecurityException("Failed to decrypt the client secret");
				}
			}

			// Create form
			return new ApiClientModel(apiClientData.Name, apiClientData.ClientId, clientSecret, apiClientData.RedirectUri);
		}

		/// <summary>
		/// Converts an API client to an ApiClientData.
		/// </summary>
		/// <param name="apiClientModel">The API client.</param>
		/// <param name="rsaKey">The RSA key.</param>
		/// <returns>The ApiClientData.</returns>
		public static ApiClientData ToData(this ApiClientModel apiClientModel, IRsaKey rsaKey)
		{
			// Check input
			if (apiClientModel == null)
			{
				throw new ArgumentNullException(nameof(apiClientModel));
			}
			if (rsaKey == null)
			{
				throw new ArgumentNullException(nameof(rsaKey));
			}

			// Encrypt client secret
			string encryptedClientSecret = null;
			// An empty or null secret is stored as null; only non-empty secrets are encrypted.
			if (!apiClientModel.ClientSecret.IsNullOrEmpty())
			{
				// CreationUserId is not set here; callers fill it in after conversion.
				if (!rsaKey.TryEncrypt64(apiClientModel.ClientSecret, out encryptedClientSecret))
				{
					throw new SecurityException("Failed to encrypt the client secret");
				}
			}

			// Create form
			return new ApiClientData
			{
				Name = apiClientModel.Name,
				ClientId = apiClientModel.ClientId,
				ClientSecret = encryptedClientSecret,
				RedirectUri = apiClientModel.RedirectUri
			};
		}
		#endregion
	}
}
