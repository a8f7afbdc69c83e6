namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

    /// <summary>
    /// The app-wide events between view models that do not hold each other: one instance, with a
    /// handler property per event and Publish methods that raise them.
    /// </summary>
    public sealed class EventAggregator
    {
        public static EventAggregator Instance { get; } = new EventAggregator();

        private EventAggregator()
        {
        }

        public EventHandler<CreateTabEventArgs> CreateNewTabCommandInvoked { get; set; }

        /// <summary>
        /// A link asked to open in a new tab under the current one (the url).
        /// </summary>
        public EventHandler<string> ChildTabRequested { get; set; }

        /// <summary>
        /// Navigate the current tab to the url.
        /// </summary>
        public EventHandler<EventArgs<string>> NavigateUrlEventHandler { get; set; }

        /// <summary>
        /// Clear the search text of the page of this tab type (TabType name).
        /// </summary>
        public EventHandler<EventArgs<string>> ClearSearchedTextEventHandler { get; set; }

        public EventHandler<EventArgs<string>> ConnectionNavigateEventHandler { get; set; }

        /// <summary>
        /// Delete the history item with this id.
        /// </summary>
        public EventHandler<EventArgs<int>> HistoryDeleteItemTrigger { get; set; }

        public EventHandler<DownloadHandlerEventArgs> UserActionForDownloadFileHandler { get; set; }

        public EventHandler CloseMainWindowEvent { get; set; }

        public EventHandler<CloseWindowCommandEventArgs> CloseEventHandler { get; set; }

        public EventHandler<WindowWidthChangedEventArgs> WindowWidthChanged { get; set; }

        public EventHandler<WebViewChangedEventArgs> WebViewChanged { get; set; }

        public EventHandler<AddressBarTextChangedEventArgs> AddressBarTextChanged { get; set; }

        public EventHandler FindInPageEventHandler { get; set; }

        public EventHandler NotifyBookmarkEventHandler { get; set; }

        internal EventHandler<EventArgs<ScreenType>> ScreenChanged { get; set; }

        public void PublishCreateNewTabCommand(object sender, CreateTabEventArgs e) => this.CreateNewTabCommandInvoked?.Invoke(sender, e);

        public void PublishCloseWindowCommand(object sender, CloseWindowCommandEventArgs e) => this.CloseEventHandler?.Invoke(sender, e);

        public void PublishWindowWidthChanged(object sender, WindowWidthChangedEventArgs e) => this.WindowWidthChanged?.Invoke(sender, e);

        public void PublishWebViewChanged(object sender, WebViewChangedEventArgs e) => this.WebViewChanged?.Invoke(sender, e);

        public void PublishAddressBarTextChanged(object sender, AddressBarTextChangedEventArgs e) => this.AddressBarTextChanged?.Invoke(sender, e);

        public void PublishFindInPageCommand() => this.FindInPageEventHandler?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The personal bookmarks changed.
        /// </summary>
        public void PublishNotifyBookmarkCommand() => this.NotifyBookmarkEventHandler?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Show the main, login or no-network screen.
        /// </summary>
        internal void UpdatedScreenCommand(ScreenType screenType) => this.ScreenChanged?.Invoke(this, new EventArgs<ScreenType>(screenType));
    }
}
