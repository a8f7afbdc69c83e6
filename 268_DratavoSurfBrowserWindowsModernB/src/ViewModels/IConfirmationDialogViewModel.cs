/*
 * Describes a confirmation dialog with a title, message, icon, button label and colour, a
 * visibility flag, close and ok commands, and settable delegates for close and ok requests.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IConfirmationDialogViewModel : IViewModelBase
    {
        /// <summary>
        /// These are plain delegate properties, so assigning with = drops handlers added earlier.
        /// </summary>
        EventHandler CloseRequested { get; set; }
        EventHandler OkRequested { get; set; }
        string Title { get; set; }
        string Message { get; set; }
        string TitleIcon { get; set; }
        bool IsConfirmationDialogVisible { get; set; }
        string ConfirmButton { get; set; }
        SolidColorBrush ButtonColor { get; set; }
        ICommand CloseConfirmationDialogCommand { get; }
        ICommand OkRequestCommand { get; }
        void OpenConfirmationDialog(string title, string message, string titleIcon, string confirmButtonName, SolidColorBrush buttonColor);
    }
}
