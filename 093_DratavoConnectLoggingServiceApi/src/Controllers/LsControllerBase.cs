/*
 * Base class that applies the "Common" rate-limiting policy to every derived controller.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;

namespace Dratavo.Connect.LoggingService.Api.Controllers;

[EnableRateLimiting("Common")]
public abstract class LsControllerBase : ControllerBase;
