namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;

    using Commands;

    /// <summary>
    /// WebView2 Runtime Download ViewModel
    /// </summary>
    /// <seealso cref="Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels.ViewModelBase" />
    public class WebView2RuntimeDownloadViewModel : ViewModelBase
    {
        /// <summary>
        /// URL
        /// </summary>
        private const string URL = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

        /// <summary>
        /// The window controls view model instance
        /// </summary>
        private WindowControlsViewModel windowControlsViewModelInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebView2RuntimeDownloadViewModel"/> class.
        /// </summary>
        /// <param name="windowControlsViewModelInstance">The window controls view model instance.</param>
        /// <exception cref="ArgumentNullException">windowControlsViewModelInstance.</exception>
        public WebView2RuntimeDownloadViewModel(WindowControlsViewModel windowControlsViewModelInstance)
        {
            // The instance is required here, but the public setter below still accepts null
            // afterwards.
            this.windowControlsViewModelInstance = windowControlsViewModelInstance ?? throw new ArgumentNullException(nameof(windowControlsViewModelInstance));
        }

        /// <summary>
        /// Gets the open download command.
        /// </summary>
        /// <value>The open download command.</value>
        public ICommand OpenDownloadCommand
        {
            get
            {
                // A new command object is built on every read of the property, so bindings that
                // read it twice get two distinct instances.
                return new RelayCommands((param) =>
                {
                    // Passing a URL to Process.Start relies on .NET Framework's default shell
                    // execution to open it in the default browser.
                    Process.Start(URL);
                }, null);
            }
        }

        /// <summary>
        /// Gets the window close command.
        /// </summary>
        /// <value>The window close command.</value>
        public ICommand WindowCloseCommand
        {
            get
            {
                return new RelayCommands((param) =>
                {
                    // Closing this prompt ends the whole application, since nothing can run
                    // without the browser engine.
                    Application.Current.Shutdown();
                }, null);
            }
        }

        /// <summary>
        /// Gets or sets the window controls view model instance.
        /// </summary>
        /// <value>The window controls view model instance.</value>
        public WindowControlsViewModel WindowControlsViewModelInstance
        {
            get { return windowControlsViewModelInstance; }
            set
            {
                // Skips the change notification when the same instance is assigned again.
                if (Equals(value, windowControlsViewModelInstance))
                {
                    return;
                }

                windowControlsViewModelInstance = value;
                this.OnPropertyChanged();
            }
        }
    }
}
