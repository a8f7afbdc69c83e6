namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

    /// <summary>
    /// The tab the user selected in the tab bar.
    /// </summary>
    public class TabSelectionChangedArgs : EventArgs
    {
        public TabSelectionChangedArgs(TabItemViewModel selectedTab)
        {
            this.SelectedTab = selectedTab;
        }

        public TabItemViewModel SelectedTab { get; }
    }
}
