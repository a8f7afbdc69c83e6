/*
 * Abstract base for the API controllers, with the "Common" rate-limiting policy applied to every
 * subclass. It resolves the request's database context and token user from the request services on
 * first access. It then keeps them in fields, so later uses in the same request share one
 * instance. It also extracts model-binding errors that carry an exception.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Base Controller for all management server web-api.
    /// </summary>
[EnableRateLimiting("Common")]
  public abstract class BaseApiController : ControllerBase
  {
    #region PROPERTIES

    private ApplicationDbContext databaseContext;
    /// <summary>
    /// The context comes from the request's service provider and is cached in the field above.
    /// </summary>
    protected ApplicationDbContext DatabaseContext { get { return databaseContext ?? (databaseContext = HttpContext.RequestServices.GetService<ApplicationDbContext>()); } }

    private TokenUser BackingTokenuser;

    public TokenUser TokenUser
    {
      get
      {
        // If the execution context or its user is null, the field stays null and the lookup runs
        // again on the next access.
        if (BackingTokenuser == null)
        {
          BackingTokenuser =
            HttpContext.RequestServices.GetService<IExecutionContextService>().ExecutionContext?.User;
        }
        return BackingTokenuser;
      }
      set
      {
        BackingTokenuser = value;
      }
    }

    #endregion

    #region PROTECTED METHODS

    /// <summary>
    /// Only errors that have an Exception are kept, which skips message-only validation errors. The
    /// result is empty when the model state is valid, and one key can appear several times.
    /// </summary>
    protected List<KeyValuePair<string, ModelError>> GetParsingExceptions()
    {
      if (ModelState.IsValid)
      {
        return new List<KeyValuePair<string, ModelError>>();
      }
      
      var parsingErrors = new List<KeyValuePair<string, ModelError>>();
      
      foreach (var state in this.ModelState)
      {
        if (state.Value != null)
        {
          foreach (var error in state.Value.Errors)
          {
            if (error.Exception != null)
            {
              parsingErrors.Add(new KeyValuePair<string, ModelError>(state.Key, error));
            }
          }
        }
      }
      
      return parsingErrors;
    }

    #endregion
  }
}
