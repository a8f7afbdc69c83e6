namespace Dratavo.HelpDesk.Framework.Client.Sabha.Models
{
    /// <summary>
    /// Kind of Sabha room a support request opens.
    /// </summary>
    public enum RoomTypes
    {
        Chat,
        Video
    }
}
