/*
 * Wraps the tab provider with argument checks and chooses between adding and updating a tab, keyed
 * on its TabName. AddNewTab and AddOrUpdateTab both update a tab that already exists and add one
 * that does not. They differ only in when an existing tab is left untouched. The other methods
 * forward straight to the provider and return its results.
 */
using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Utils;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// The TabManagement service helps to manage the manipulations that are possible w.r.t the tab management.
    /// </summary>
    internal sealed class TabManagementService : ITabManagementService
    {
        #region Private Declarations

        private readonly ITabProvider _tabProvider;

        #endregion Private Declarations

        #region Constructor/Destructor

        public TabManagementService(ITabProvider tabProvider)
        {
            _tabProvider = tabProvider ?? throw new System.ArgumentNullException("tabProvider");
        }

        #endregion Constructor/Destructor

        #region Public Methods

        /// <summary>
        /// Adds or Update a new tab model.
        /// </summary>
        /// <param name="tabModel"></param>
        public long AddNewTab(TabModel tabModel)
        {
            // The model goes to the shared validator before its TabName is read.
            CommonUtils.ValidateParam(tabModel, "tabModel");
            if (_tabProvider.TabExists(tabModel.TabName))
            {
                // For an existing tab, an empty incoming Url returns 0 without any provider write,
                // whatever the tab type.
                if (string.IsNullOrEmpty(tabModel.Url))
                {
                    return 0;
                }
                return _tabProvider.UpdateTab(tabModel);
            }
            return _tabProvider.AddTab(tabModel);
        }

        /// <summary>
        /// Deletes the tab.
        /// </summary>
        /// <param name="tabName"></param>
        public long DeleteTab(string tabName)
        {
            CommonUtils.ValidateParam(tabName, "tabName");
            return _tabProvider.DeleteTab(tabName);
        }

        /// <summary>
        /// Gets the tab based on the tab name
        /// </summary>
        /// <param name="tabName"></param>
        public TabModel GetTab(string tabName)
        {
            CommonUtils.ValidateParam(tabName, "tabName");
            return _tabProvider.GetTab(tabName);
        }

        /// <summary>
        /// No filtering happens here; the provider's list is returned as is.
        /// </summary>
        public List<TabModel> GetAllTabs()
        {
            return _tabProvider.GetAllTabs();
        }

        public long ClearAllTabs()
        {
            return _tabProvider.ClearAllTabs();
        }

        public long AddOrUpdateTab(TabModel tab)
        {
            CommonUtils.ValidateParam(tab, "tab");
            // Existence is decided by TabName alone, so two models with the same name refer to one
            // stored tab.
            if (_tabProvider.TabExists(tab.TabName))
            {
                // Only tabs whose TabType exactly equals "WebView" (case-sensitive) are skipped
                // for an empty Url. Any other type with an empty Url is still updated, unlike in
                // AddNewTab.
                if (tab.TabType.Equals("WebView") && string.IsNullOrEmpty(tab.Url))
                {
                    return 0;
                }
                return _tabProvider.UpdateTab(tab);
            }
            return _tabProvider.AddTab(tab);
        }

        /// <summary>
        /// Which tabs count as blank is decided by the provider; its result is returned unchanged.
        /// </summary>
        public long RemoveBlankTabs()
        {
            return _tabProvider.DeleteBlankTabs();
        }

        #endregion Public Methods
    }
}
