namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions
{
    /// <summary>
    /// Implicit numbering from zero, so inserting members shifts later values.
    /// </summary>
    public enum AuthorizationType
    {
        NoSecurity,
        Basic,
        AccessToken,
        Certificate
    }
}
