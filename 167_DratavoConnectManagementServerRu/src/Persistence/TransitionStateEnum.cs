namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Persistence
{
    /// <summary>
    /// This is used to keep a record of when the rule was "known" to have blocked (true) or
    /// passed (false) the evaluation. <br />
    /// The reason behind this is to avoid continuous logging of device not matching rule logs. <br />
    /// Also this value stays until the EXIT operation is taken, not only for a few hours or days.
    /// </summary>
    public enum TransitionStateEnum 
    {
        /// <summary>
        /// Values start at 1, so the default 0 matches no member.
        /// </summary>
        ALLOWED = 1,
        BLOCKED = 2,
        RESET = 3
    }
}
