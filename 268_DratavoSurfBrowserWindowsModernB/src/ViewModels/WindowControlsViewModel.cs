namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Utilities;
    using Commands;

    /// <summary>
    /// WindowControlsViewModel for the Window.
    /// </summary>
    /// <seealso cref="Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels.ViewModelBase" />
    /// <seealso cref="Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels.IWindowControlsViewModel" />
    public class WindowControlsViewModel : ViewModelBase, IWindowControlsViewModel
    {
        /// <summary>
        /// The maximized window state.
        /// </summary>
        private bool isMaximized;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowControlsViewModel" /> class.
        /// </summary>
        public WindowControlsViewModel()
        {
            // Guards against the aggregator not existing yet; in that case this instance never
            // reacts to close requests.
            if (EventAggregator.Instance != null)
            {
                EventAggregator eventAggregator = EventAggregator.Instance;
                eventAggregator.CloseEventHandler += this.OnCloseEventHandler;
            }
        }

        /// <summary>
        /// Gets the close window command.
        /// </summary>
        /// <value>
        /// The close window command.
        /// </value>
        public ICommand CloseWindowCommand
        {
            get
            {
                // Always executable, so the close button is never disabled.
                return new RelayCommands((p) => this.CloseWindow(p), (p) => true);
            }
        }

        /// <summary>
        /// Gets the maximize restore command.
        /// </summary>
        /// <value>
        /// The maximize restore command.
        /// </value>
        public ICommand MaximizeRestoreCommand
        {
            get
            {
                return new RelayCommands((p) => this.MaximizeRestore(p), null);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is maximized.
        /// </summary>
        /// <value><c>true</c> if this instance is maximized; otherwise, <c>false</c>.</value>
        public bool IsMaximized
        {
            get
            {
                return this.isMaximized;
            }

            set
            {
                this.isMaximized = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the minimize window command.
        /// </summary>
        /// <value>
        /// The minimize window command.
        /// </value>
        public ICommand MinimizeWindowCommand
        {
            get
            {
                return new RelayCommands((p) => this.MinimizeWindow(p), null);
            }
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void CloseWindow(object obj)
        {
            Window window = Window.GetWindow(obj as FrameworkElement);

            if (window != null)
            {
                // Any window that is not the main window ends the whole application; only the main
                // window is closed on its own.
                if (!(window is MainWindow))
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Maximizes the restore.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void MaximizeRestore(object obj)
        {
            Window window = Window.GetWindow(obj as FrameworkElement);

            if (window != null)
            {
                // Secondary windows simply toggle between normal and maximized; the main window
                // goes through the state manager instead.
                if (!WindowStateManager.IsMainWindow)
                {
                    window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                    this.IsMaximized = window.WindowState == WindowState.Maximized;
                }
                else if (WindowStateManager.IsFullScreenEnabled)
                {
                    // With full screen allowed, the main window alternates between full screen and
                    // maximized, and IsMaximized then tracks the full-screen flag.
                    if (WindowStateManager.IsFull)
                    {
                        WindowStateManager.DoMaximize(window);
                    }
                    else if (!WindowStateManager.IsFull)
                    {
                        WindowStateManager.DoFullscreen(window);
                    }

                    this.IsMaximized = WindowStateManager.IsFull;
                }
                else
                {
                    // Without full screen, the state manager's maximize logic decides the result,
                    // and IsMaximized is read back from it.
                    WindowStateManager.DoMaximize(window);
                    this.IsMaximized = WindowStateManager.IsMax;
                }
            }
        }

        /// <summary>
        /// Minimizes the window.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void MinimizeWindow(object obj)
        {
            // The command parameter must be an element inside the window; anything else yields
            // null and nothing happens.
            Window window = Window.GetWindow(obj as FrameworkElement);
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Called when [close event handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnCloseEventHandler(object sender, EventArgs e)
        {
            // The event sender is passed through as the element used to find the window, so it
            // must be a FrameworkElement inside the window to close.
            this.CloseWindowCommand.Execute(sender);
        }
    }
}
