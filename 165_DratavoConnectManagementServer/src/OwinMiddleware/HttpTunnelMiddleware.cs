using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.DevicesRemoteControl;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.OwinMiddleware
{
	/// <summary>
	/// Supports http(s) and websocket tunnelling from Client to MC or from MC to PA
	/// The RemoteControlMiddleware works with both
	/// </summary>
	public class HttpTunnelMiddleware
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly RequestDelegate next;

		/// <summary>
		/// Initializes a new instance of HttpTunnelMiddleware
		/// </summary>
		/// <param name="next">The owin next steps</param>
		/// <param name="deviceRemoteControlService">Service for remote control</param>
		/// <param name="executionContextService">The execution context service</param>
		/// <param name="dbContextFactory">The DbContext factory to create new instances or retrieve the dbContext from the current OWIN context.</param>
		public HttpTunnelMiddleware(RequestDelegate next, IDeviceRemoteControlService deviceRemoteControlService, IExecutionContextService executionContextService, IMsDbContextFactory dbContextFactory)
		{
			this.next = next;
			DeviceRemoteControlService = deviceRemoteControlService;
			ExecutionContextService = executionContextService;
			DbContextFactory = dbContextFactory;
		}

		private IDeviceRemoteControlService DeviceRemoteControlService { get; set; }
		private IExecutionContextService ExecutionContextService { get; set; }
		private IMsDbContextFactory DbContextFactory { get; set; }

		/// <summary>
		/// Invokes the middlewares work to figure out if the request was
		/// for remote control and to call the device remote control service
		/// </summary>
		/// <param name="context">The owin context</param>
		/// <returns>A task to represent this</returns>
		public async Task Invoke(HttpContext context)
		{
			var sw = Stopwatch.StartNew();

			// -1 means no device was found. Only a positive id routes the request to remote
			// control.
			int deviceId = -1;
			string suffix = null;
			bool logAudit = false;

			// First attempt: the device id, suffix and audit flag are parsed from the remote
			// control URL itself.
			if (!RemoteControlHelper.TryParseRemoteControlUri(context.Request.GetEncodedPathAndQuery(), out deviceId, out suffix, out logAudit))
			{
				// Requests under the web base path are never matched by cookie or referer, so the
				// app's own pages are not tunnelled.
				if (!context.Request.Path.StartsWithSegments(MSParameterInfo.WebBasePath))
				{
					// When the match comes from the cookie or referer, the whole path and query is
					// forwarded as the suffix.
					suffix = context.Request.GetEncodedPathAndQuery();

					//if the URL doesn't match, check if there is a remote control session id cookie and a referer header that identifies the callback URL
					if (!RemoteControlHelper.TryGetRemoteControlSessionCookie(context, out var _, out deviceId) ||
						!RemoteControlHelper.TryParseHeaderReferer(context, out deviceId))
					{
						await next(context).ConfigureAwait(false);
						return;
					}
				}
			}

			if (deviceId > 0)
			{
				Log.Debug("Remote control took {SwElapsedMilliseconds}ms to parse URL", sw.ElapsedMilliseconds);

				var tokenUser = ExecutionContextService.ExecutionContext?.User;
				// A missing or invalid token user is sent to login. A valid user without
				// permission gets an error page. Neither reaches the device.
				if (tokenUser == null || !tokenUser.IsValid)
				{
					RedirectToLogin(context);
				}
				else if (!UserHasRemoteControlPermission(tokenUser.Permissions))
				{
					RedirectToErrorPage(context, ErrorCode.RemoteControlNoPermissions);
				}
				else
				{
					await ProcessRemoteControlRequestAsync(context, deviceId, suffix, tokenUser, logAudit);
				}
			}
			else
			{
				await next(context).ConfigureAwait(false);
			}
		}

		private async Task ProcessRemoteControlRequestAsync(HttpContext context, int deviceId, string suffix, Services.OAuthHelpers.TokenUser tokenUser, bool logAudit)
		{
			try
			{
				var sw = Stopwatch.StartNew();

				using (var dbContext = DbContextFactory.CreateNewApplicationDbContext())
				{
					//send request to pa
					var responseMessageTask = await DeviceRemoteControlService.ExecuteRemoteControlRequestAsync(dbContext, deviceId, suffix, context.Request.Method, context.Request.Headers,
						context.Request.Body, logAudit);

					Log.Debug("Remote control took {SwElapsedMilliseconds}ms to serialize HTTP request and send to PA", sw.ElapsedMilliseconds);
					sw.Restart();

					var responseMessage = await responseMessageTask;

					Log.Debug("Remote control took {SwElapsedMilliseconds}ms to wait for response from PA", sw.ElapsedMilliseconds);
					sw.Restart();

					// An error message from the device side counts as a failure even when a status
					// code is present. It is thrown so the BaseException handler redirects to the
					// error page.
					if (!string.IsNullOrEmpty(responseMessage.ErrorMessage))
					{
						throw new FailedServiceCallException(ErrorCode.DeviceRemoteControlRequestFailed, responseMessage.ErrorMessage);
					}

					//write headers and content to owinresponse
					context.Response.StatusCode = responseMessage.StatusCode;

					foreach (KeyValuePair<string, string[]> httpHeader in responseMessage.Headers)
					{
						// For .css requests, the relayed content-type is replaced with text/css
						// through the ContentType property, so it is not added as a raw header as
						// well.
						if ((suffix.Contains(".css") && httpHeader.Key.Equals("content-type", StringComparison.InvariantCultureIgnoreCase)))
						{
							// ...remove from header and set in properties instead
							context.Response.ContentType = "text/css";
							continue;
						}

						context.Response.Headers.Add(httpHeader.Key, httpHeader.Value);
					}

					// Cookies record the user and device, so later requests that lack the remote
					// control URL can still be routed by the cookie check in Invoke.
					RemoteControlHelper.AddCookiesToRespond(context, tokenUser.UserId, deviceId);

					// The body arrives base64-encoded and is written out as raw bytes.
					var decodedContentBytes = Convert.FromBase64String(responseMessage.ContentBase64);
					await context.Response.BodyWriter.WriteAsync(decodedContentBytes).ConfigureAwait(false);
				}

				Log.Debug("Remote control took {SwElapsedMilliseconds}ms to deserialize request and write response", sw.ElapsedMilliseconds);
			}
			catch (BaseException e)
			{
				Log.Error(e, "Exception processing remote control request");
				RedirectToErrorPage(context, e.ErrorCode);
			}
			catch (OperationCanceledException)
			{
				RedirectToErrorPage(context, ErrorCode.DeviceRemoteControlRequestTimeout);
			}
			catch (Exception e)
			{
				Log.Error(e, "Exception processing remote control request");
				RedirectToErrorPage(context, ErrorCode.InternalServerError);
			}
		}

		private static void RedirectToLogin(HttpContext context)
		{
			RemoteControlHelper.RemoveCookiesToRespond(context);

			string hostname = new Uri(context.Request.GetEncodedUrl()).GetLeftPart(UriPartial.Authority);

			context.Response.Redirect(hostname + "/Connect/login");
		}

		private static void RedirectToErrorPage(HttpContext owinContext, ErrorCode errorCode)
		{
			RemoteControlHelper.RemoveCookiesToRespond(owinContext);

			string url = HttpResponseHelper.BuildErrorPageUrl(errorCode.ToString(), new Uri(owinContext.Request.GetEncodedUrl()), false, "error");

			owinContext.Response.Redirect(url);
		}

		private static bool UserHasRemoteControlPermission(IReadOnlyDictionary<DataStructures.Permissions.PermissionTypes, DataStructures.Permissions.FunctionPermissions> userPermissions)
		{
			// A null dictionary or a missing entry means no permission. Any level above None is
			// enough.
			return userPermissions != null && userPermissions.TryGetValue(DataStructures.Permissions.PermissionTypes.Devices, out var permission) && permission > DataStructures.Permissions.FunctionPermissions.None;
		}
	}
}
