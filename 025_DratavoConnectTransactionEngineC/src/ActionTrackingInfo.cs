namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// Each member is a separate bit so the flags combine, and ToString prints them like "UserAction,
/// RuleAlert". A new member needs the next unused bit, 1 &lt;&lt; 8.
/// </summary>
[Flags]
public enum ActionTrackingFlag
{
    //Data collection type after collection processed by biz logic
    DataCollection = 1 << 0,

    //Command sent by admin
    UserAction = 1 << 1,

    RuleAlert = 1 << 2,

    //Action initiated by fingerprint regeneration logic in LUGI
    Fingerprint = 1 << 3,

    /// <summary>
    /// Action initiated by enrichment/new device installables in LUGI
    /// </summary>
    DataCollectionInstallable = 1 << 4,

    //Action initiated by disconnected devices check
    DisconnectedDevices = 1 << 5,

    //Action initiated by a push notification in LUGI
    PushNotification = 1 << 6,

    //Action initiated by a ping LUGI
    IsPing = 1 << 7,

    //Response of a transaction the device started: only the action it names is tracked
    TrackOnlySpecifiedActionForEmbeddedTransaction = 1 << 8,
    NoPersistence = 512,
    NoTrackingRequired = 1024,
    None = 0,
}

public class ActionTrackingInfo
{
    public ActionTrackingFlag ActionTrackingFlag
    {
        get;
        set;
    }

    public int? UserId
    {
        get;
        set;
    }

    public int? RuleId
    {
        get;
        set;
    }

    public uint? ChainId
    {
        get;
        set;
    }

    public bool SendBrowserNotification
    {
        get;
        set;
    }

    /// <summary>
    /// UserId, ChainId and SendBrowserNotification are left out of log lines.
    /// </summary>
    public override string ToString()
    {
        return $"{nameof(ActionTrackingInfo)} RuleId:{RuleId} Flags:{ActionTrackingFlag}";
    }
}
