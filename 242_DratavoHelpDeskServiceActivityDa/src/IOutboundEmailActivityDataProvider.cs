namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{
    /// <summary>
    /// Declares nothing beyond IActivityTypeDataProvider; only the type itself differs.
    /// </summary>
    public interface IOutboundEmailActivityDataProvider
        : IActivityTypeDataProvider
    {
    }
}
