/*
 * Signs the caller out by deleting their refresh tokens and clearing the logged-in flag on their
 * user record. The endpoint allows anonymous callers and swallows failures, so every call answers
 * 200 OK whether or not anything was changed.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
  public class AuthenticationController : BaseApiController
  {
    #region STATIC/CONSTANT VARIABLES

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region CONSTRUCTOR

    public AuthenticationController(IOAuthApiService apiClientsService)
    {
      ApiClientsService = apiClientsService;
    }

    #endregion

    #region PROPERTIES

    private IOAuthApiService ApiClientsService { get; }

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Sign Out current user
    /// </summary>
    /// <returns>On success HttpStatusCode.OK</returns>
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPost]
    [Route("api/logout")]
    [Route("api/v1/logout")]
    [PublicApiMethod]
    [AllowAnonymous]
    public IActionResult SignOut()
    {
      // TokenUser is null when the request carries no usable token; nothing is touched then.
      if (TokenUser != null)
      {
        var userId = TokenUser.UserId;
        try
        {
          // Both steps share one try block, so if deleting the tokens throws, the logged-in flag
          // is left unchanged.
          ApiClientsService.DeleteRefreshTokens(DatabaseContext, userId);
          var connectUser = DatabaseContext.SecurityUsers.FirstOrDefault(u => u.Id == userId);
          if (connectUser != null)
          {
            connectUser.IsLoggedIn = false;
            DatabaseContext.SaveChanges();
          }
        }
        catch (Exception)
        {
          Log.Debug("deleting refresh token failed - already deleted.");
        }
      }

      return Ok();
    }

    #endregion
  }
}
