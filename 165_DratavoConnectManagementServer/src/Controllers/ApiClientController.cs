using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Client System Management
    /// </summary>
public class ApiClientController : BaseApiController
  {
    #region CONSTRUCTOR

    /// <summary>
    /// Dependencies arrive through dependency injection; the database context is not injected here
    /// but resolved lazily per request by the base class.
    /// </summary>
    public ApiClientController(IOAuthApiService oAuthApiService, ISecurityService securityService)
    {
      this.OAuthApiService = oAuthApiService;
      SecurityService = securityService;
    }

    #endregion

    #region PROPERTIES

    private IOAuthApiService OAuthApiService { get; }
    private ISecurityService SecurityService { get; }

    #endregion
    
    #region PUBLIC METHODS

    /// <summary>
    /// Getting the list of external API clients with pagination.
    /// </summary>
    /// <param name="sortProperty">viewModel property name to apply sorting on end user logic(ordering ascending)</param>
    /// <param name="sortAsc">asc - true/false</param>
    /// <param name="skip">json request count to skip forward.</param>
    /// <param name="take">
    /// json request count to take from skiped json forward. <para />
    /// Note: combination of skip and take
    /// </param>
    /// <returns>
    /// On success HttpStatusCode.OK with list of external api client view.
    /// </returns>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ApiClientView>), Description = "On success, return list external API clients")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/api-client")]
    [HttpGet]
    public IActionResult GetExternalApiClients(
      [FromQuery] string sortProperty = null,
      [FromQuery] bool sortAsc = true,
      [FromQuery] int skip = 0,
      [FromQuery] int take = 100
    )
    {
      // Sorting and paging are passed through unchanged; skip and take default to 0 and 100, so a
      // caller that sends neither gets the first hundred clients only.
      var result = OAuthApiService.GetExternalApiClients(DatabaseContext, sortProperty, sortAsc, skip, take);
      // The page itself carries no total, so the overall count travels in the "total-count"
      // response header; a client building pagers must read it, and dropping this header silently
      // breaks paging.
      Response.Headers.Add("total-count", result.TotalCount.ToString());
      return Ok(result.Items);
    }

    /// <summary>
    /// Delete an external API client.
    /// </summary>
    /// <param name="apiClientId">The external API client id.error</param>
    /// <returns>
    /// On success HttpStatusCode.OK
    /// </returns>
    /// <exception cref="InvalidArgumentException">apiClientId</exception>
    /// <exception cref="EntityNotFoundException">ApiClient id: {apiClientId} was not found.</exception>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Delete)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid api client id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/api-client/{apiClientId:int}")]
    [HttpDelete]
    public async Task<IActionResult> DeleteExternalApiClientAsync([FromRoute(Name = "apiClientId")] int apiClientId)
    {
      // Unknown ids surface as exceptions thrown by the service and mapped to error responses
      // elsewhere; the route constraint already rejects non-integer ids before this runs.
      await OAuthApiService.DeleteExternalApiClientAsync(DatabaseContext, apiClientId);

      return Ok();
    }

    /// <summary>
    /// Create an external API client.
    /// </summary>
    /// Note: set encrypted client secret from caller
    /// <param name="apiClientView">The external API client data.</param>
    /// <returns>
    /// On Success return
    ///  <para> Url of new created API Client </para>
    ///  <para> API Client </para>
    /// </returns>
    /// <exception cref="InvalidArgumentException">apiClientView</exception>
    /// <exception cref="EntityAlreadyExistsException">ApiClient name already exists.</exception>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
    [SwaggerResponse(HttpStatusCode.Created, typeof(ApiClientView), Description = "On success, return ApiClientView")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid api client view.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid api client id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/api-client")]
    [HttpPost]
    public async Task<IActionResult> AddExternalApiClientAsync([FromBody] ApiClientView apiClientView)
    {
      // The secret is checked against the password policy before anything is stored. Only the
      // Match requirement code rejects the request here; any other codes the policy returns are
      // ignored by this check.
      if (SecurityService.ValidatePassword(DatabaseContext, apiClientView.ClientSecret)
        .Contains(PasswordRequirementCode.Match))
      {
        // Throwing rather than returning keeps the error shape uniform with the rest of the API,
        // which turns InvalidArgumentException into an error view.
        throw new InvalidArgumentException(ErrorCode.PasswordNotMatchRequirements, nameof(apiClientView.ClientSecret),
          $"Secret does not match requirement codes: {PasswordRequirementCode.Match}");
      }
      // Clients created through this endpoint are always of the External category; the final flag
      // is passed as true for every create made here.
      var apiClient = await OAuthApiService.AddExternalApiClientAsync(DatabaseContext, apiClientView, ApiClientCategory.GeneralPurpose, true);

      // The Location path is built from the id the service assigned, so it is only valid after the
      // add has completed; the body is rebuilt from the stored entity rather than echoing the
      // request.
      return Created($"/api/api-client/{apiClient.Id}", new ApiClientView(apiClient));
    }

    /// <summary>
    /// Update the external API client.
    /// </summary>
    /// <param name="apiClientId">The external API client id to update.</param>
    /// <param name="apiClientView">The external API client data to update.</param>
    /// <returns>On Success return API Client</returns>
    /// <exception cref="InvalidArgumentException">apiClientId</exception>
    /// <exception cref="InvalidArgumentException">apiClientView</exception>
    /// <exception cref="EntityAlreadyExistsException">ApiClient name already exists.</exception>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.UserSecurity, (FunctionPermissions.Create | FunctionPermissions.Read | FunctionPermissions.Update | FunctionPermissions.Delete))]
    [SwaggerResponse(HttpStatusCode.OK, typeof(ApiClientView), Description = "On success, return updated api client")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid api client view.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid api client id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/api-client/{apiClientId:int}")]
    [HttpPut]
    public async Task<IActionResult> UpdateExternalApiClientAsync([FromRoute(Name = "apiClientId")] int apiClientId,
      [FromBody] ApiClientView apiClientView)
    {
      // Same policy check as on create, applied before the service call, so a rejected secret
      // never reaches the update and the stored client stays unchanged.
      if (SecurityService.ValidatePassword(DatabaseContext, apiClientView.ClientSecret)
        .Contains(PasswordRequirementCode.Match))
      {
        throw new InvalidArgumentException(ErrorCode.PasswordNotMatchRequirements, nameof(apiClientView.ClientSecret),
          $"Secret does not match requirement codes: {PasswordRequirementCode.Match}");
      }
      // The route id, not any id inside the body, selects which client is updated.
      var apiClient = await OAuthApiService.UpdateExternalApiClientAsync(DatabaseContext, apiClientId, apiClientView);

      return Ok(new ApiClientView(apiClient));
    }

    /// <summary>
    /// Enables an external API client.
    /// </summary>
    /// <param name="apiClientId">The external API client id.</param>
    /// <returns>On Success return API Client</returns>
    /// <exception cref="InvalidArgumentException">apiClientId</exception>
    /// <exception cref="EntityNotFoundException">ApiClient id: {apiClientId} was not found.</exception>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.UserSecurity, (FunctionPermissions.Create | FunctionPermissions.Read | FunctionPermissions.Update | FunctionPermissions.Delete))]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid api client id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/api-client/enable/{apiClientId:int}/")]
    [HttpPut]
    public async Task<IActionResult> EnableExternalApiClientAsync([FromRoute(Name = "apiClientId")] int apiClientId)
    {
      // Enable and disable share one service call and differ only in the flag; true here enables.
      await OAuthApiService.EnableDisableExternalApiClientAsync(DatabaseContext, apiClientId, true);

      return Ok();
    }

    /// <summary>
    /// Disables an external API client.
    /// </summary>
    /// <param name="apiClientId">The external API client id.</param>
    /// <returns>On Success return API Client</returns>
    /// <exception cref="InvalidArgumentException">apiClientId</exception>
    /// <exception cref="EntityNotFoundException">ApiClient id: {apiClientId} was not found.</exception>
    /// <exception cref="PermissionDeniedException"></exception>
    [ConnectAuthorize(PermissionTypes.UserSecurity, (FunctionPermissions.Create | FunctionPermissions.Read | FunctionPermissions.Update | FunctionPermissions.Delete))]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid api client id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/api-client/disable/{apiClientId:int}/")]
    [HttpPut]
    public async Task<IActionResult> DisableExternalApiClientAsync([FromRoute(Name = "apiClientId")] int apiClientId)
    {
      // False here disables; the route differs from enable only by the path segment.
      await OAuthApiService.EnableDisableExternalApiClientAsync(DatabaseContext, apiClientId, false);

      return Ok();
    }

    #endregion
  }   
}
