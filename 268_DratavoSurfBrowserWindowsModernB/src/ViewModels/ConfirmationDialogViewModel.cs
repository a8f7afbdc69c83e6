/*
 * Holds the title, message, icon, button label, button brush and visibility of a confirmation
 * dialog for a view to bind to. A caller fills all of them and shows the dialog in one step
 * through OpenConfirmationDialog. The view then runs one of three commands, and each of them hides
 * the dialog again. Only the close and OK commands also raise CloseRequested or OkRequested with
 * this object as sender, so the caller learns which choice was made.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class ConfirmationDialogViewModel : ViewModelBase, IConfirmationDialogViewModel
    {
        #region Local Variables
        private string title = string.Empty;
        private string message = string.Empty;
        private string titleIcon = string.Empty;
        private string confirmButton = string.Empty;
        private bool isConfirmationDialogVisible;
        private SolidColorBrush buttonColor = new SolidColorBrush();
        #endregion

        #region Events  
        /// <summary>
        /// These are settable delegate properties, not C# events, so assigning one replaces any
        /// handler already stored, while += still combines handlers.
        /// </summary>
        public EventHandler CloseRequested { get; set; }
        public EventHandler OkRequested { get; set; }
        #endregion

        #region Properties
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Setters return early on an unchanged value, so assigning the same content raises
                // no notification. For strings, == compares the text, not the instance.
                if (value == title)
                {
                    return;
                }
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                if (value == message)
                {
                    return;
                }
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        public string TitleIcon
        {
            get
            {
                return titleIcon;
            }
            set
            {
                if (value == titleIcon)
                {
                    return;
                }
                titleIcon = value;
                OnPropertyChanged(nameof(TitleIcon));
            }
        }
        public bool IsConfirmationDialogVisible
        {
            get
            {
                return isConfirmationDialogVisible;
            }
            set
            {
                if (value == isConfirmationDialogVisible)
                {
                    return;
                }
                isConfirmationDialogVisible = value;
                OnPropertyChanged(nameof(IsConfirmationDialogVisible));
            }
        }
        public string ConfirmButton
        {
            get
            {
                return confirmButton;
            }
            set
            {
                if (value == confirmButton)
                {
                    return;
                }
                confirmButton = value;
                OnPropertyChanged(nameof(ConfirmButton));
            }
        }
        public SolidColorBrush ButtonColor
        {
            get
            {
                return buttonColor;
            }
            set
            {
                // SolidColorBrush does not overload ==, so this compares references. A new brush
                // with the same color still counts as a change and notifies.
                if (value == buttonColor)
                {
                    return;
                }
                buttonColor = value;
                OnPropertyChanged(nameof(ButtonColor));
            }
        }
        #endregion

        #region Commands  
        /// <summary>
        /// Each read of this property builds a new RelayCommands instance, so a binding keeps
        /// whichever instance it fetched.
        /// </summary>
        public ICommand CloseConfirmationDialogCommand
        {
            get
            {
                return new RelayCommands(
                    p =>
                    {
                        // The dialog is hidden before the event is raised, so a CloseRequested
                        // handler already sees IsConfirmationDialogVisible as false.
                        IsConfirmationDialogVisible = false;

                        EventRaiser.Raise(CloseRequested, this);
                    });
            }
        }

        public ICommand OkRequestCommand
        {
            get
            {
                return new RelayCommands(
                    p =>
                    {
                        IsConfirmationDialogVisible = false;

                        EventRaiser.Raise(OkRequested, this);
                    });
            }
        }

        /// <summary>
        /// This hides the dialog without raising CloseRequested or OkRequested, so subscribers are
        /// not told it was dismissed this way.
        /// </summary>
        public ICommand OnPopupCloseCommand
        {
            get
            {
                return new RelayCommands(
                    p =>
                    {
                        IsConfirmationDialogVisible = false;
                    });
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Visibility turns on before ConfirmButton and ButtonColor are assigned, so anything
        /// reacting to IsConfirmationDialogVisible at that moment still sees the previous button
        /// label and brush.
        /// </summary>
        public void OpenConfirmationDialog(string title, string message, string titleIcon, string confirmButtonName, SolidColorBrush buttonColor)
        {
            Title = title;
            Message = message;
            TitleIcon = titleIcon;
            IsConfirmationDialogVisible = true;
            ConfirmButton = confirmButtonName;
            ButtonColor = buttonColor;
        }
        #endregion
    }
}
