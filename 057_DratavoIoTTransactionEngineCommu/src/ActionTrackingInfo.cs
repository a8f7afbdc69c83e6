/*
 * Records who or what started an action, a user or a rule, and which tracking flags apply, so the
 * action can be followed through the engine.
 */
using System;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class ActionTrackingInfo
    {
        public ActionTrackingFlag ActionTrackingFlag { get; set; }
        public int? UserId { get; set; }
        public int? RuleId { get; set; }
        public uint? ChainId { get; set; }

        public bool SendBrowserNotification { get; set; }

        public override string ToString() 
        { 
            // Only RuleId and the flags are logged; UserId, ChainId and SendBrowserNotification
            // are left out.
            return $"{nameof(ActionTrackingInfo)} RuleId:{RuleId} Flags:{ActionTrackingFlag}";
        }
    }

    /// <summary>
    /// The values are single bits, so they combine. For example, UserAction | PushNotification is
    /// 66 and prints as "UserAction, PushNotification".
    /// </summary>
    [Flags]
    public enum ActionTrackingFlag
    {
        DataCollection = 1,
        UserAction = 2,
        RuleAlert = 4,
        Fingerprint = 8,
        DataCollectionInstallable = 16,
        DisconnectedDevices = 32,
        PushNotification = 64,
        IsPing = 128
    }
}
