namespace Dratavo.HelpDesk.Framework.Caching
{
    /// <summary>
    /// The change a configuration update message reports.
    /// </summary>
    public enum Operation
    {
        Add,
        Edit,
        Delete
    }
}
