namespace Dratavo.IoT.Protocols.Utilities.PACommon.Rollback
{
    /// <summary>
    /// Unknown is zero, so an unset or default value reads as Unknown.
    /// </summary>
    public enum RollbackOperation
    {
        /// <summary>
        /// Unknown setting
        /// </summary>
        Unknown = 0
    }
}
