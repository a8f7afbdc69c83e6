/*
 * Gathers optional message fragments into a dictionary keyed by position and joins them into one
 * text. Slot 0 is an error description, slot 1 is a callback message, and additional messages
 * follow from slot 2 onward. Empty inputs are ignored, so nothing is added for them.
 */
using Dratavo.Connect.TransactionEngine.Communication;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Actions
{
    public class RuleResultMessageBuilder
    {
        const int actionResponseMessageIndex = 0;
        const int actionResultCallbackMessageIndex = 1;
        /// <summary>
        /// Not constant: it grows with each accepted additional message, so the next one gets a
        /// fresh key after the two fixed slots.
        /// </summary>
        int additionalInfoMessageIndex = 2;

        Dictionary<int, string> messageParts = new Dictionary<int, string>();

        public void SetActionResponseInfo(ActionResponse? actionResponse)
        {
            // A missing response or error code 0 adds nothing. A previously stored error part is
            // left as it was.
            if (actionResponse == null || actionResponse.ErrorCode == 0)
                return;
            
            // Falls back to fixed text when the helper gives no description for the code.
            var errorDescription = ErrorCodesHelper.GetDescription(actionResponse.ErrorCode) ?? "Unknown error code";
            messageParts[actionResponseMessageIndex] = $"Error Code: {errorDescription}";
        }

        public void SetActionResultCallbackInfo(string? actionResultCallbackMessage)
        {
            if (string.IsNullOrEmpty(actionResultCallbackMessage))
                return;

            messageParts[actionResultCallbackMessageIndex] = actionResultCallbackMessage;
        }

        public void AddAdditionalInfoMessage(string? additionalInfoMessage)
        {
            if (string.IsNullOrEmpty(additionalInfoMessage))
                return;

            messageParts[additionalInfoMessageIndex] = additionalInfoMessage;
            // Advanced only after a non-empty message is stored. Repeated calls therefore append
            // instead of overwrite, unlike the two setters.
            additionalInfoMessageIndex++;
        }

        public override string? ToString()
        {
            // Parts are joined in key order with ". ". For example, an error plus one additional
            // message gives "Error Code: <description>. <message>".
            var result = string.Join(". ", messageParts
                .OrderBy(x => x.Key)
                .Where(x => !string.IsNullOrEmpty(x.Value))
                .Select(x => x.Value));

            // Returns null rather than an empty string when no part was set.
            return string.IsNullOrEmpty(result) ? null : result;
        }
    }
}
