/*
 * Holds one configured message: paths for reading device id and type, its processing flag, and the
 * list of request/response definitions it uses.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Onvif.Utilities.Definitions;

public class OnvifMessage
{
    public string Name;
    public string DeviceIdPath { get; set; }
    public string DeviceTypePath { get; set; }
    public string SuccessMessageResponseId { get; set; }
    public RequestProcessingFlag RequestProcessing { get; set; }
    public List<OnvifRequestResponse> Requests { get; set; }
    /// <summary>
    /// Defaults to true when a definition leaves it unset.
    /// </summary>
    public bool PopulateResponseBody { get; set; } = true;
}
