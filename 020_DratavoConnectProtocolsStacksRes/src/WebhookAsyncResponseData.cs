namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

/// <summary>
/// Structure contains data of command message with actual result from async request
/// </summary>
/// <param name="Json">JSON which we received from webhook (raw) with result or error of operation</param>
/// <param name="RequestId">Unique id of request to PA to perform asynchronous operation. We save it as a part of transaction</param>
public record struct WebhookAsyncResponseData(uint RequestId, string Json);
