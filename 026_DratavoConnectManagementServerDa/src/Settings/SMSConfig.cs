namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// SMS sending settings (setting "SMSConfig"): on/off and who is told when the SMS limit is reached.
/// </summary>
public class SMSConfig
{
    public bool Enabled { get; set; }

    public string? SmsLimitEmailRecipient { get; set; }
}
