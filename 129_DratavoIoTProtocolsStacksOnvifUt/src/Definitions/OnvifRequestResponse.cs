/*
 * Describes one request of a message: URL and envelope templates with their parameter maps,
 * content type, whether authentication is needed, and how the payload is handled.
 */
using System.Collections.Generic;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.IoT.Protocols.Stacks.Onvif.Utilities.Definitions;

public class OnvifRequestResponse
{
    public string Id;
    public string SuccessResponseMessageKey { get; set; }
    public string UrlTemplate { get; set; }
    public Dictionary<string, string> UrlParams { get; set; }
    public string EnvelopeTemplate { get; set; }
    public Dictionary<string, string> EnvelopeParams { get; set; }
    public string ContentType { get; set; }
    /// <summary>
    /// Unless set otherwise, authentication is required and the payload is handled as text.
    /// </summary>
    public bool RequiresAuthentication { get; set; } = true;
    public PayloadHandlingFlag PayloadHandlingFlag { get; set; } = PayloadHandlingFlag.Text;
}
