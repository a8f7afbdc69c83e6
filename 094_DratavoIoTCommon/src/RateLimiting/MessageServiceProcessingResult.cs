/*
 * Carries one processing outcome: the action result, a success flag, error text, and whether
 * processing should continue.
 */
namespace Dratavo.IoT.Common.RateLimiting
{
    public class MessageServiceProcessingResult<TActionResult>
    {
        public TActionResult ActionResult { get; init; }
        public bool Success { get; init; }
        public string ErrorMessage { get; init; }
        public bool ShouldContinue { get; init; }
    }
}
