using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// Extensions for easier communication with SANS Server Rest API implementation
/// </summary>
public static class InputNGExtensionsREST
{
    /// <summary>
    /// Used in APIs that return large amounts of data, so we reduce the amount of data cached by us.
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    public static bool PreventPayloadAndHeaderCaching(this InputNG msg)
    {
        // TryAdd returns false when the key already exists and leaves the stored value unchanged,
        // so only the first call reports true.
        return msg.AdditionalBatchItems.TryAdd(nameof(PreventPayloadAndHeaderCaching), true);
    }
}
