using System;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

/// <summary>
/// The daily SMS counter stored as JSON in SmsLimitInfoes.SmsLimitJsonInfo.
/// </summary>
public class SMSLimitModel
{
    public DateTimeOffset LastSentDate { get; set; }

    public int Counter { get; set; }

    public bool EmailAlertSent { get; set; }
}
