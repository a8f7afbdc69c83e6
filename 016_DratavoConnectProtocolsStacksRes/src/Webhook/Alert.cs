/*
 * Holds one alert's id, description, type and timestamp as strings; the constructor stores msg as
 * Description.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook;

public class Alert
{
    public Alert(string id, string msg, string type, string timestamp)
    {
        Id = id;
        Description = msg;
        Type = type;
        Timestamp = timestamp;
    }
    
    public string? Id { get; set; }

    public string? Description { get; set; }

    public string? Type { get; set; }

    public string? Timestamp { get; set; }
}
