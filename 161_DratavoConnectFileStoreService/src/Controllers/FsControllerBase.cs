/*
 * Base controller that attaches the Common rate limiting policy to the controllers derived from
 * it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;

namespace Dratavo.Connect.FileStoreService.Controllers;

[EnableRateLimiting("Common")]
public class FsControllerBase : ControllerBase
{
}
