namespace Dratavo.HelpDesk.Framework.SelfHost
{
    /// <summary>
    /// Whether a self-hosted service is running; the default value is Stopped.
    /// </summary>
    public enum ServiceStatus
    {
        Stopped,
        Started
    }
}
