/*
 * Holds the message ids tied to a long-running request's event, alert result, success and failure,
 * plus an optional file store purpose.
 */
using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public class CustomLongRunningResponse
    {
        public string EventMessageId { get; set; }
        public string AlertResultMessageId { get; set; }
        public string SuccessId { get; set; }
        public string FailureId { get; set; }
        public FileStoreFilePurpose? filePurposeType { get; set; }
    }
}
