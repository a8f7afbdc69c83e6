/*
 * Collects message parts in numbered slots and joins them into one text: slot 0 holds an error
 * description from an action response, slot 1 a callback message, and slots from 2 upward extra
 * info in the order it was added. Output follows slot order, not call order.
 */
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Actions;

public class RuleResultMessageBuilder
{
    /// <summary>
    /// Next free slot for extra info; it starts after the two fixed slots and moves up once per
    /// accepted message.
    /// </summary>
    private int additionalInfoMessageIndex = 2;
    private Dictionary<int, string> messageParts = new();
    private const int actionResponseMessageIndex = 0;
    private const int actionResultCallbackMessageIndex = 1;

    public void SetActionResponseInfo(ActionResponse actionResponse)
    {
        // An error code of zero is treated as success, so no part is stored.
        if (actionResponse is null || actionResponse.ErrorCode == 0)
        {
            return;
        }

        var errorDescription = ErrorCodesHelper.GetDescription(actionResponse.ErrorCode) ?? "Unknown error code";
        // A later call overwrites this slot rather than adding a second error.
        messageParts[actionResponseMessageIndex] = $"Error Code: {errorDescription}";
    }

    public void SetActionResultCallbackInfo(string actionResultCallbackMessage)
    {
        if (string.IsNullOrEmpty(actionResultCallbackMessage))
        {
            return;
        }

        messageParts[actionResultCallbackMessageIndex] = actionResultCallbackMessage;
    }

    public void AddAdditionalInfoMessage(string additionalInfoMessage)
    {
        if (string.IsNullOrEmpty(additionalInfoMessage))
        {
            return;
        }

        messageParts[additionalInfoMessageIndex] = additionalInfoMessage;
        additionalInfoMessageIndex++;
    }

    public override string? ToString()
    {
        var orderedParts = messageParts.OrderBy(x => x.Key)
                        .Where(x => !string.IsNullOrEmpty(x.Value))
                        .Select(x => x.Value);

        var sb = string.Join(". ", orderedParts);

        // Gives null rather than an empty string when no part was stored.
        return string.IsNullOrEmpty(sb) ? null : sb;
    }
}
