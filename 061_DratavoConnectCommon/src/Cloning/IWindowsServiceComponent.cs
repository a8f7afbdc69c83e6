namespace Dratavo.Connect.Common.Cloning
{
    /// <summary>Field based component structure for windows services</summary>
    public interface IWindowsServiceComponent
    {
        /// <summary>
        /// Every member is settable, so an instance can be filled one field at a time.
        /// </summary>
        string MachineName { get; set; }

        string ServiceName { get; set; }
        string ServicePath { get; set; }
        string DisplayName { get; set; }
    }
}
