using Microsoft.Web.WebView2.Core;
using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    /// <summary>
    /// Provides helper methods for managing context menus in WebView2.
    /// </summary>
    public interface IContextMenuHelperService
    {
        /// <summary>
        /// Handles the context menu requested event to replace specific external command menu items
        /// with internal commands, and optionally removes unwanted menu items.
        /// </summary>
        /// <param name="e">The event args containing context menu information.</param>
        /// <param name="coreWebView">The CoreWebView2 instance to retrieve commands.</param>
        IList<CoreWebView2ContextMenuItem> HandleContextMenu(CoreWebView2ContextMenuRequestedEventArgs e, CoreWebView2 coreWebView);
    }
}
