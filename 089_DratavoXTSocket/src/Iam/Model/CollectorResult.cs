/*
 * Defines the outcome records a collector can report and a table of per-metric facts for the IAM
 * enum. CollectorResult has three nested records: Success carries nothing, Failure carries an
 * error string, and Data pairs an IAM value with an untyped payload. The IamTypeExtensions methods
 * map each IAM value to its key, label, description, unit, value type, range buckets and change
 * threshold. Some of these methods throw ArgumentOutOfRangeException for values they do not list,
 * while others fall back to false, zero or an empty list.
 */
using Dratavo.XTSocket.Transform.Models;

namespace Dratavo.XTSocket.Iam.Model;

internal abstract record CollectorResult
{
    /// <summary>
    /// Ready-made error texts that can be passed to the Failure constructor.
    /// </summary>
    public const string NO_SUBSCRIBERS = "No Active Subscribers";
    public const string DEAD_OBJECT = "Dead object";
    public const string UNKNOWN = "Unknown error";

    public sealed record Success : CollectorResult;

    public sealed record Failure : CollectorResult
    {
        /// <summary>
        /// A public field rather than a positional property, so it still takes part in the record's
        /// value equality but can be reassigned after construction.
        /// </summary>
        public string error;

        public Failure(string error)
        {
            this.error = error;
        }
    }

    /// <summary>
    /// Unlike Success and Failure, Data is not sealed, so other records can derive from it; payload
    /// is typed as object, so a reader must rely on type to know what it holds.
    /// </summary>
    public record Data : CollectorResult
    {
        public IAM type;
        public object payload;

        public Data(IAM type, object payload)
        {
            this.type = type;
            this.payload = payload;
        }
    }
}

internal static class IamTypeExtensions
{
    /// <summary>
    /// Snake-case machine key for each of the nine listed values; any other IAM value throws rather
    /// than returning a default.
    /// </summary>
    internal static string GetKey(this IAM type)
        => type switch
        {
            IAM.RAM_USED => "ram_used",
            IAM.RAM_USED_PERCENT => "ram_used_percent",
            IAM.PRIVATE_MEMORY => "private_memory",
            IAM.APP_PRIORITY => "app_priority",
            IAM.VIRTUAL_MEMORY => "virtual_memory",
            IAM.APP_CACHE => "app_cache",
            IAM.INTERNAL_STORAGE => "internal_storage",
            IAM.CRASHES => "crashes",
            IAM.LAST_OPENED => "last_opened",
            _ => throw new ArgumentOutOfRangeException(nameof(type), "Unknown IamType")
        };

    internal static string GetMsg(this IAM type)
        => type switch
        {
            IAM.RAM_USED => "App Ram Used (MB)",
            IAM.RAM_USED_PERCENT => "App Ram Used (%)",
            IAM.PRIVATE_MEMORY => "App Private Memory",
            IAM.APP_PRIORITY => "App Priority",
            IAM.VIRTUAL_MEMORY => "App Virtual Memory",
            IAM.APP_CACHE => "App Cache",
            IAM.INTERNAL_STORAGE => "App Used Internal Storage",
            IAM.CRASHES => "App Crashes",
            IAM.LAST_OPENED => "App Last Opened",
            _ => throw new ArgumentOutOfRangeException(nameof(type), "Unknown IamType")
        };

    internal static string GetDescription(this IAM type)
        => type switch
        {
            IAM.RAM_USED => "How much real RAM the app is currently using, This the sum of total private dirty, private clean, share dirty and shared clean",
            IAM.RAM_USED_PERCENT => "How much of your total RAM this app is using in %",
            IAM.PRIVATE_MEMORY => "Memory used exclusively by this app and cannot be shared with others. This contains modified and read-only memory",
            IAM.APP_PRIORITY => "How important the system considers this app — affects resource allocation",
            IAM.VIRTUAL_MEMORY => "Reserved memory space for app operations in ROM, not always in active used",
            IAM.APP_CACHE => "App Cache memory in ROM",
            IAM.INTERNAL_STORAGE => "Space used by the app to store data in the internal storage (e.g., settings, databases, caches).",
            IAM.CRASHES => "Reason for app crashes, with cause, message and stacktrace",
            IAM.LAST_OPENED => "Last time the app was opened",
            _ => throw new ArgumentOutOfRangeException(nameof(type), "Unknown IamType")
        };

    /// <summary>
    /// CRASHES and LAST_OPENED are the only event types, and they are also the values IsDisplayable
    /// rejects and GetDispUnit and GetReturnType throw on.
    /// </summary>
    internal static bool IsEvent(this IAM type)
        => type switch
        {
            IAM.CRASHES => true,
            IAM.LAST_OPENED => true,
            _ => false
        };

    internal static bool IsDisplayable(this IAM type)
        => type switch
        {
            IAM.RAM_USED => true,
            IAM.RAM_USED_PERCENT => true,
            IAM.PRIVATE_MEMORY => true,
            IAM.APP_PRIORITY => true,
            IAM.VIRTUAL_MEMORY => true,
            IAM.APP_CACHE => true,
            IAM.INTERNAL_STORAGE => true,
            _ => false
        };

    /// <summary>
    /// Each numeric list holds ten numbers that line up as five low/high pairs with no gaps, e.g.
    /// RAM_USED 0..511 is followed by 512..2047. APP_PRIORITY instead holds five strings, with
    /// empty strings at the second and fourth positions. Event types and unlisted values get an
    /// empty list instead of an exception, and int and string entries are both boxed into object.
    /// </summary>
    internal static List<object> GetRanges(this IAM type)
        => type switch
        {
            IAM.RAM_USED => [
                0, 511,
                512, 2047,
                2048, 8191,
                8192, 16383,
                16384, 32767
            ],
            IAM.RAM_USED_PERCENT => [
                 0, 9,
                 10, 24,
                 25, 49,
                 50, 74,
                 75, 100
            ],
            IAM.PRIVATE_MEMORY => [
                0, 199,
                200, 499,
                500, 999,
                1000, 1999,
                2000, 3000
            ],
            IAM.APP_PRIORITY => [
                "Low", "","Normal", "","High"
            ],
            IAM.VIRTUAL_MEMORY => [
                0, 1023,
                1024, 4095,
                4096, 16383,
                16384, 32767,
                32768, 65535
            ],
            IAM.APP_CACHE => [
                0, 9,
                10, 49,
                50, 199,
                200, 499,
                500, 1000
            ],
            IAM.INTERNAL_STORAGE => [
                0, 999,
                1000, 9999,
                10000, 49999,
                50000, 74999,
                75000, 99999
            ],
            _ => []
        };

    /// <summary>
    /// APP_PRIORITY, the event types and any unlisted value get 0; only RAM_USED_PERCENT uses 1 and
    /// only INTERNAL_STORAGE uses 10.
    /// </summary>
    internal static int GetSignificantChange(this IAM type)
        => type switch
        {
            IAM.RAM_USED => 5,
            IAM.RAM_USED_PERCENT => 1,
            IAM.PRIVATE_MEMORY => 5,
            IAM.VIRTUAL_MEMORY => 5,
            IAM.APP_CACHE => 5,
            IAM.INTERNAL_STORAGE => 10,
            _ => 0
        };

    /// <summary>
    /// Every numeric metric except RAM_USED_PERCENT is reported in MB; APP_PRIORITY is listed with
    /// an empty unit, so it returns "" instead of throwing.
    /// </summary>
    internal static string GetDispUnit(this IAM type)
        => type switch
        {
            IAM.RAM_USED => "MB",
            IAM.RAM_USED_PERCENT => "%",
            IAM.PRIVATE_MEMORY => "MB",
            IAM.APP_PRIORITY => "",
            IAM.VIRTUAL_MEMORY => "MB",
            IAM.APP_CACHE => "MB",
            IAM.INTERNAL_STORAGE => "MB",
            _ => throw new ArgumentOutOfRangeException(nameof(type), "Unknown IamType")
        };

    /// <summary>
    /// APP_PRIORITY is the only STRING type, matching its string labels in GetRanges; the event
    /// types throw here.
    /// </summary>
    internal static DataType GetReturnType(this IAM type) =>
        type switch
        {
            IAM.RAM_USED => DataType.INTEGER,
            IAM.RAM_USED_PERCENT => DataType.INTEGER,
            IAM.PRIVATE_MEMORY => DataType.INTEGER,
            IAM.APP_PRIORITY => DataType.STRING,
            IAM.VIRTUAL_MEMORY => DataType.INTEGER,
            IAM.APP_CACHE => DataType.INTEGER,
            IAM.INTERNAL_STORAGE => DataType.INTEGER,
            _ => throw new ArgumentOutOfRangeException(nameof(type), "Unknown IamType")
        };
}
