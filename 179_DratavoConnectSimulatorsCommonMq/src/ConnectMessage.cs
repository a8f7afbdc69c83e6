using System.Text.Json.Nodes;

namespace Dratavo.Connect.Simulators.Common.Mqtt;

/// <summary>
/// Connect message format (request, response, errors)
/// </summary>
public class ConnectMessage : Message
{
    /// <summary>
    /// Transaction ID assigned by device
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Originator of the Request or Response. In case of errors, it would be the device
    /// </summary>
    public string From { get; set; }

    /// <summary>
    /// Target of the Request or Response. In case of errors, it would be the device
    /// </summary>
    public string To { get; set; }

    /// <summary>
    /// Response/Response with no observation/Error Resource
    /// </summary>
    public JsonNode Resource { get; set; }

    /// <summary>
    /// Transaction Id of targeted request(mandatory for all responses)
    /// </summary>
    public string TransactionId { get; set; }
   
    /// <summary>
    /// Default Constructor
    /// </summary>
    public ConnectMessage()
    {
        // Id and TransactionId are not set here either, so every string and the resource start
        // null; with the handler's default options null members are left out of the published
        // JSON.
        From = null;
        To = null;
        Resource = null;
    }
}
