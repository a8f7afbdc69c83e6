/*
 * Bundles a status kind, the ParserInput template that RestDataParser reads for result and
 * connection-status paths, and long-running settings.
 */
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public class RestResponse
{
    public ResponseStatusType ResponseStatusType { get; set; }
    public ResponseTemplate ParserInput { get; set; }
    public CustomLongRunningResponse LongRunningResponse { get; set; }
}
