/*
 * Pairs where a response's status comes from, HTTP or application code, with the template the
 * parser reads the response by.
 */
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class RestResponse
    {
        #region | Properties | 
        public ResponseStatusType ResponseStatusType { get; set; }
        public ResponseTemplate ParserInput { get; set; }
        #endregion
    }
}
