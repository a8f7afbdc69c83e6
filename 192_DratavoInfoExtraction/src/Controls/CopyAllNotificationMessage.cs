using GalaSoft.MvvmLight.Messaging;

namespace Dratavo.InfoExtraction.Controls
{
    /// <summary>
    ///     Class for notification when "Copy all" was pressed
    /// </summary>
    public class CopyAllNotificationMessage
    {
    }
}
