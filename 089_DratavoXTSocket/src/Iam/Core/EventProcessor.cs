using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Iam.Model;
using IamType = Dratavo.XTSocket.Iam.Model.IAM;

namespace Dratavo.XTSocket.Iam.Core;

/// <summary>
/// Handles event-based IAM features (CRASHES and LAST_OPENED).
/// Transforms their data into standard formats.
/// </summary>
internal static class EventProcessor
{
    /// <summary>
    /// Process an IAM event and return transformed data.
    /// </summary>
    /// <param name="data">The collector result data to process</param>
    /// <returns>JArray of name-value pairs or null if type not handled</returns>
    public static JArray? Process(CollectorResult.Data data)
    {
        // A missing payload yields null for every type, so callers treat it like an unhandled
        // type.
        if (data.payload == null)
        {
            return null;
        }

        // Only CRASHES and LAST_OPENED are turned into name/value arrays; every other type returns
        // null.
        return data.type switch
        {
            IamType.CRASHES => HandleCrash(data),
            IamType.LAST_OPENED => HandleLastOpened(data),
            _ => null
        };
    }

    /// <summary>
    /// Transform crash details into standard format.
    /// Extracts exception information and produces Message, Cause, and Stacktrace fields.
    /// </summary>
    private static JArray? HandleCrash(CollectorResult.Data data)
    {
        var exception = data.payload as Exception;
        // A non-Exception payload yields null. Otherwise the result has three entries, e.g.
        // [{n:"Message",v:...},{n:"Cause",v:...},{n:"Stacktrace",v:...}], with empty strings
        // standing in for null parts.
        return exception == null
            ? null
            : new JArray { new JObject { { "n", "Message" }, { "v", exception.Message ?? "" } }, new JObject { { "n", "Cause" }, { "v", GetRootCause(exception)?.Message ?? "" } }, new JObject { { "n", "Stacktrace" }, { "v", exception.StackTrace ?? "" } } };
    }

    /// <summary>
    /// Transform last opened timestamp into standard format.
    /// Produces Current Focus field.
    /// </summary>
    private static JArray? HandleLastOpened(CollectorResult.Data data) => 
        new()
        {
            new JObject
            {
                { "n", "Current Focus" }, 
                { "v", data.payload as string ?? "" }
            }
        };
    
    /// <summary>
    /// Get root cause of exception by traversing inner exceptions
    /// </summary>
    private static Exception GetRootCause(Exception ex)
    {
        // Follows InnerException to the deepest one; an exception with no inner one is its own
        // cause.
        while (ex.InnerException != null)
        {
            ex = ex.InnerException;
        }
        return ex;
    }
}
