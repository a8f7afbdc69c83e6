namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
    using Models;

    /// <summary>
    /// The New Tab Created Event Args
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class CreateTabEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateTabEventArgs"/> class.
        /// </summary>
        public CreateTabEventArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateTabEventArgs" /> class.
        /// </summary>
        /// <param name="addressBarText">The address bar text.</param>
        /// <param name="viewModel">The view model.</param>
        public CreateTabEventArgs(string addressBarText, IViewModelBase viewModel)
        {
            this.AddressBarText = addressBarText;
            this.CurrentPageViewModel = viewModel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateTabEventArgs"/> class.
        /// </summary>
        /// <param name="tabViewType">The tab view type.</param>
        public CreateTabEventArgs(Nullable<TabType> tabViewType)
        {
            // A null tab type is allowed and leaves every other property unset.
            this.TabViewType = tabViewType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateTabEventArgs" /> class.
        /// </summary>
        /// <param name="addressBarText">The address bar text.</param>
        /// <param name="title">The title.</param>
        /// <param name="tabName">The tab name.</param>
        /// <param name="tabType">Type of the tab.</param>
        public CreateTabEventArgs(string addressBarText, string title, string tabName, TabType tabType)
        {
            this.AddressBarText = addressBarText;
            this.TitleText = title;
            this.TabName = tabName;
            // Texts are fixed once set; only the view model and tab type can change later.
            this.TabViewType = tabType;
        }

        /// <summary>
        /// Gets the address bar text.
        /// </summary>
        /// <value>
        /// The address bar text.
        /// </value>
        public string AddressBarText { get; }

        /// <summary>
        /// Gets the title text.
        /// </summary>
        /// <value>
        /// The title text.
        /// </value>
        public string TitleText { get; }

        /// <summary>
        /// Gets the name of the tab.
        /// </summary>
        /// <value>
        /// The name of the tab.
        /// </value>
        public string TabName { get; }

        /// <summary>
        /// Gets or sets the current page view model.
        /// </summary>
        /// <value>
        /// The current page view model.
        /// </value>
        public IViewModelBase CurrentPageViewModel { get; set; }

        /// <summary>
        /// Gets or sets the type of the tab view.
        /// </summary>
        /// <value>
        /// The type of the tab view.
        /// </value>
        public Nullable<TabType> TabViewType { get; set; }
    }
}
