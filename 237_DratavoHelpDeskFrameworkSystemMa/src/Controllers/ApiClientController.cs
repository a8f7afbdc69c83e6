/*
 * Exposes Web API endpoints that list, register and revoke API clients, plus an OAuth redirect
 * endpoint. The three management actions need the SystemAdmin claim, pass the "ApiClients" feature
 * toggle (a disabled toggle surfaces as NotFoundException) and hand the work to the injected
 * IApiClientProvider. The redirect action reads client_id and inner_state from the posted state.
 * It then sends the browser either to the built-in ValraNix sign-in page or to the redirect URI
 * stored for that client, carrying the authorization code along.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.System.RestApi.Properties;
using Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Providers;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Controllers
{
	/// <summary>
	/// These class-level attributes apply to every action unless overridden; RedirectToApiClient
	/// opts out with OverrideAuthorization so the authorization server can post to it without a
	/// signed-in user.
	/// </summary>
	[Authorize]
	[LicenseAuthorize(LicenseStatus.Valid)]
	[RoutePrefix("apiClients")]
	public class ApiClientController : BasicController
	{
		#region Properties

		private IApiClientProvider ApiClientProvider { get; set; }

		/// <summary>
		/// Supplies the configured ValraNix client id that RedirectToApiClient compares against to
		/// pick the internal sign-in route.
		/// </summary>
		private OAuthConfigSection AuthConfig { get; set; }
		#endregion

		#region Constructors

		public ApiClientController(IApiClientProvider apiClientProvider, OAuthConfigSection authConfig)
		{
			// Set properties
			ApiClientProvider = apiClientProvider;
			AuthConfig = authConfig;
		}
		#endregion ApiClientController

		#region ApiClientController Service

		/// <summary>
		/// Gets all API clients.
		/// </summary>
		/// <returns>All API clients.</returns>
		[HttpGet, Route("")]
		[LicenseAuthorize(LicenseStatus.Valid)]
		[ClaimAuthorize("SystemAdmin", "true")]
		public async Task<IEnumerable<ApiClientModel>> GetApiClients()
		{
			// A disabled toggle is reported as NotFoundException, so callers cannot tell a
			// switched-off feature from a missing route.
			if(!FeatureToggles.IsEnabled("ApiClients"))
			{
				Log.ErrorFormat("{0} feature is not enabled.", "ApiClients");
				throw new NotFoundException();
			}

			Log.TraceBegin();
			var result = await ApiClientProvider.GetAllAsync();
			Log.TraceEnd();
			return result;
		}

		/// <summary>
		/// Registers an API client.
		/// </summary>
		/// <param name="newApiClient">New API client.</param>
		/// <returns>The API client status.</returns>
		[HttpPost, Route("")]
		[LicenseAuthorize]
		[ClaimAuthorize("SystemAdmin", "true")]
		public async Task<ApiClientModel> RegisterApiClient([FromBody]ApiClientModel newApiClient)
		{
			if (!FeatureToggles.IsEnabled("ApiClients"))
			{
				Log.ErrorFormat("{0} feature is not enabled.", "ApiClients");
				throw new NotFoundException();
			}
			Log.TraceBegin();
			var result = await ApiClientProvider.AddAsync(newApiClient, User.Identity);
			Log.TraceEnd();
			return result;
		}

		/// <summary>
		/// Revokes an API client.
		/// </summary>
		/// <param name="clientId">The client id of the API client to revoke.</param>
		[HttpDelete, Route("{clientId}")]
		[ClaimAuthorize("SystemAdmin", "true")]
		[LicenseAuthorize]
		public async Task RevokeApiClient(string clientId)
		{
			if (!FeatureToggles.IsEnabled("ApiClients"))
			{
				Log.ErrorFormat("{0} feature is not enabled.", "ApiClients");
				throw new NotFoundException();
			}
			Log.TraceBegin();
			await ApiClientProvider.DeleteAsync(clientId);
			Log.TraceEnd();
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ApiClientController));
		#endregion ApiClientController Service

		#region Devices Service - OAuth

		/// <summary>
		/// Posted to from the OAuth authorization server, this method
		/// redirects to the client application.
		/// </summary>
		/// <param name="code">The access code.</param>
		/// <param name="state">The OAUTH state.</param>
		/// <returns>A redirect response to the client.</returns>
		[OverrideAuthorization]
		[HttpPost, Route("redirect")]
		public async Task<RedirectResult> RedirectToApiClient(string code, string state)
		{
			Log.TraceBegin();

			// Both values are checked before parsing, so an empty state never reaches
			// ParseQueryString.
			if (code.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(code));
			}
			if (state.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(state));
			}

			// The state is treated as a query string, e.g. "client_id=abc&inner_state=xyz" gives
			// clientId "abc" and innerState "xyz".
			var stateValues = HttpUtility.ParseQueryString(state);
			string clientId = stateValues.Get("client_id");
			string innerState = stateValues.Get("inner_state");

			// Compute the redirect uri
			string redirectUri;
			// A state without client_id, or one naming the configured ValraNix client, goes to the
			// internal sign-in page on the same scheme and host as this request.
			if (clientId == null || clientId == AuthConfig.ValraNixClient.ClientId)
			{
				// When inner_state is absent, UrlEncode(null) returns null, so the whole original
				// state is encoded and passed on instead.
				redirectUri = Request.RequestUri.Scheme + "://" + Request.RequestUri.Authority + "/valranix/#/signin"
									+ "?code=" + code + "&state=" + (HttpUtility.UrlEncode(innerState) ?? HttpUtility.UrlEncode(state));
			}
			else
			{
				// The toggle is checked only on this branch, so ValraNix sign-in redirects keep
				// working while the ApiClients feature is off.
				if (!FeatureToggles.IsEnabled("ApiClients"))
				{
					Log.ErrorFormat("{0} feature is not enabled.", "ApiClients");
					throw new NotFoundException();
				}
				// With DefaultApiClientProvider this throws NotFoundException for an unknown
				// client id, before the redirect URI is inspected.
				var client = await ApiClientProvider.GetByClientIdAsync(clientId);
				if (client.RedirectUri == null)
				{
					throw new InvalidInputException(Resources.Error_NoRedirectUri);
				}
				const string basicStateFormat = "code={0}";
				const string optionalStateFormat = "&state={0}";
				string optionalState = innerState.IsNullOrEmpty() ? string.Empty : string.Format(optionalStateFormat, HttpUtility.UrlEncode(innerState));
				string apiClientState = string.Format(basicStateFormat, code) + optionalState;
				var uriBuilder = new UriBuilder(client.RedirectUri);
				if (uriBuilder.Query.Length > 1)
				{
					uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + apiClientState;
				}
				else
				{
					uriBuilder.Query = apiClientState;
				}
				redirectUri = uriBuilder.Uri.ToString();
			}

			Log.TraceEnd();
			return Redirect(redirectUri);
		}
		#endregion Devices Service
	}
}
