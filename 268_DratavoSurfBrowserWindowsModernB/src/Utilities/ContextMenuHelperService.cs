namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Web.WebView2.Core;
    using BrowserApp.Models;
    using Abstractions;

    /// <summary>
    /// Context Menu Helper Service.
    /// </summary>
    /// <seealso cref="Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.IContextMenuHelperService" />
    internal sealed class ContextMenuHelperService : IContextMenuHelperService
    {
        /// <summary>
        /// The print menu item name.
        /// </summary>
        private const string PrintMenuItemName = "print";

        /// <summary>
        /// The open new window menu item name.
        /// </summary>
        private const string OpenNewWindowMenuItemName = "openLinkInNewWindow";

        /// <summary>
        /// The open link in new tab label.
        /// </summary>
        private const string OpenLinkInNewTabLabel = "Open link in new tab";

        /// <summary>
        /// The open link label.
        /// </summary>
        private const string OpenLinkLabel = "Open link";

        /// <summary>
        /// The surf payload service.
        /// </summary>
        private readonly Abstractions.ISurfPayloadService surfPayloadService;

        /// <summary>
        /// The remove list when use in webpage as malicious. This is when user right click and click choose any item on the menu.
        /// </summary>
        private readonly string[] itemsToRemoveWhenUseInWebPageAsMalicious = new string[] { "copyImage", "copyImageLocation", "share", "copyLinkLocation" };

        /// <summary>
        /// The remove list when use in webpage capture as malicious. This is when user right click and click choose any item on the menu.
        /// </summary>
        private readonly string[] itemsToRemoveWebPageCaptureAsMalicious = new string[] { "webCapture" };

        /// <summary>
        /// The m webview context menu capabilities.
        /// </summary>
        private readonly string[] itemsToRemoveWebviewContextMenuCapabilities = new string[]
        {
            "copy",
            "paste",
            "pasteAndMatchStyle",
            "copyLinkToHighlight",
            "copyLinkLocation",
            "share"
        };

        /// <summary>
        /// The m enable open link in new tab context menu capabilities.
        /// </summary>
        private readonly string[] itemsToRemoveEnableOpenLinkInNewTabContextMenuCapabilities = new string[]
        {
            "Open link",
            "Open link in new tab",
            "saveImageAs"
        };

        /// <summary>
        /// The m enable saving image around content context menu capabilities.
        /// </summary>
        private readonly string[] itemsToRemoveEnableSavingImageAroundContentContextMenuCapabilities = new string[]
        {
            "saveMediaAs"
        };

        /// <summary>
        /// The m enable saving image around content context menu capabilities.
        /// </summary>
        private readonly string[] itemsToRemoveEnableSavingImageContentContextMenuCapabilities = new string[]
        {
            "saveMediaAs"
        };

        /// <summary>
        /// The m allowed share context menus in content.
        /// </summary>
        private readonly string[] itemsToRemoveEnableShareInTextBoxContextMenuCapabilities = new string[]
        {
           "share",
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMenuHelperService" /> class.
        /// </summary>
        /// <param name="surfPayloadService">The surf payload service.</param>
        public ContextMenuHelperService(Abstractions.ISurfPayloadService surfPayloadService)
        {
            this.surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
        }

        /// <summary>
        /// Handles the context menu.
        /// </summary>
        /// <param name="e">The <see cref="CoreWebView2ContextMenuRequestedEventArgs"/> instance containing the event data.</param>
        /// <param name="coreWebView">The core web view.</param>
        /// <returns>IList&lt;CoreWebView2ContextMenuItem&gt;.</returns>
        public IList<CoreWebView2ContextMenuItem> HandleContextMenu(CoreWebView2ContextMenuRequestedEventArgs e, CoreWebView2 coreWebView)
        {
            var cVPayLoad = this.surfPayloadService.GetPayloadConfig();
            bool isEnableKioskMode = cVPayLoad?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode ?? false;
            IList<CoreWebView2ContextMenuItem> menuList = e.MenuItems;
            var contextMenuTargetKind = e.ContextMenuTarget.Kind;
            // The engine puts the open-in-new-window entry first for links; it is swapped for a
            // custom entry that keeps navigation inside this app.
            if (menuList[0].Name == OpenNewWindowMenuItemName)
            {
                // Kiosk mode with multiple tabs disallowed opens the link in the current tab;
                // every other case opens a child tab.
                string labelForOpenLinkMenuItem = isEnableKioskMode && cVPayLoad?.CvPayloadList?.KioskModeSettings?.AllowMultipleTabs == false ? OpenLinkLabel : OpenLinkInNewTabLabel;
                CoreWebView2ContextMenuItem newMenuItemForOpenLink = coreWebView.Environment.CreateContextMenuItem(labelForOpenLinkMenuItem, null, CoreWebView2ContextMenuItemKind.Command);
                // Stays empty when the target has no link, so the custom item then raises an empty
                // URL.
                var linkUri = string.Empty;
                if (e.ContextMenuTarget.HasLinkUri)
                {
                    linkUri = e.ContextMenuTarget.LinkUri;
                }

                if (isEnableKioskMode && cVPayLoad?.CvPayloadList?.KioskModeSettings?.AllowMultipleTabs == false)
                {
                    newMenuItemForOpenLink.CustomItemSelected += (o, o1) => EventAggregator.Instance.NavigateUrlEventHandler?.Invoke(this, new EventArgs<string>(linkUri));
                }
                else
                {
                    newMenuItemForOpenLink.CustomItemSelected += (o, o1) => EventAggregator.Instance.ChildTabRequested?.Invoke(this, linkUri);
                }

                menuList[0] = newMenuItemForOpenLink;
            }

            // The payload is fetched again for each flag, so all three reads assume the
            // configuration does not change during one menu request.
            bool isDisableCopyPaste = this.surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisableCopyPaste ?? false;
            bool isDisablePrint = this.surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisablePrint ?? false;
            bool isDisableScreenCapture = this.surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisableScreenCapture ?? false;

            if (contextMenuTargetKind == CoreWebView2ContextMenuTargetKind.Page || contextMenuTargetKind == CoreWebView2ContextMenuTargetKind.SelectedText)
            {
                // Handled with an empty list suppresses the page menu entirely in kiosk mode.
                if (isEnableKioskMode)
                {
                    e.Handled = true;
                    return new List<CoreWebView2ContextMenuItem>();
                }

                if (isDisableCopyPaste)
                {
                    this.RemoveMenuItems(menuList, this.itemsToRemoveWebviewContextMenuCapabilities);
                }

                if (isDisablePrint)
                {
                    this.RemoveMenuItems(menuList, PrintMenuItemName);
                }

                if (isDisableScreenCapture)
                {
                    this.RemoveMenuItems(menuList, this.itemsToRemoveWebPageCaptureAsMalicious);
                }
            }
            else if (contextMenuTargetKind == CoreWebView2ContextMenuTargetKind.Image)
            {
                if (isEnableKioskMode)
                {
                    // For images in kiosk mode, only items named in the retain list survive,
                    // despite the field's remove-style name.
                    this.RemoveAllItemsExceptCustomItems(menuList, this.itemsToRemoveEnableOpenLinkInNewTabContextMenuCapabilities);
                    return menuList;
                }

                if (isDisableCopyPaste)
                {
                    this.RemoveMenuItems(menuList, this.itemsToRemoveWhenUseInWebPageAsMalicious);
                }

                if (isDisableScreenCapture)
                {
                    this.RemoveMenuItems(menuList, this.itemsToRemoveWebPageCaptureAsMalicious);
                }
            }
            else if (contextMenuTargetKind == CoreWebView2ContextMenuTargetKind.Video)
            {
                if (isEnableKioskMode)
                {
                    this.RemoveAllItemsExceptCustomItems(menuList, this.itemsToRemoveEnableSavingImageAroundContentContextMenuCapabilities);
                    return menuList;
                }
            }
            else if (contextMenuTargetKind == CoreWebView2ContextMenuTargetKind.Audio)
            {
                if (isEnableKioskMode)
                {
                    this.RemoveAllItemsExceptCustomItems(menuList, this.itemsToRemoveEnableSavingImageContentContextMenuCapabilities);
                    return menuList;
                }
            }

            // Share is always removed for any target that reaches this point; the kiosk branches
            // above return before it.
            this.RemoveMenuItems(menuList, this.itemsToRemoveEnableShareInTextBoxContextMenuCapabilities);
            return menuList;
        }

        /// <summary>
        /// Finds the item.
        /// </summary>
        /// <param name="menuList">The menu list.</param>
        /// <param name="itemName">The item name.</param>
        /// <returns>CoreWebView2ContextMenuItem.</returns>
        private CoreWebView2ContextMenuItem FindItem(IList<CoreWebView2ContextMenuItem> menuList, string itemName)
        {
            CoreWebView2ContextMenuItem itemToRemove = null;
            foreach (CoreWebView2ContextMenuItem item in menuList)
            {
                // Names are matched case-insensitively and only the first match is taken, so a
                // duplicate name leaves later copies in place.
                if (item.Name.Equals(itemName, StringComparison.OrdinalIgnoreCase))
                {
                    itemToRemove = item;
                    break;
                }
            }

            return itemToRemove;
        }

        /// <summary>
        /// Removes the menu item.
        /// </summary>
        /// <param name="menuList">The menu list.</param>
        /// <param name="itemToRemove">The item to remove.</param>
        private void RemoveMenuItems(IList<CoreWebView2ContextMenuItem> menuList, params string[] itemToRemove)
        {
            foreach (string item in itemToRemove)
            {
                CoreWebView2ContextMenuItem itemToRemoveFromMenu = this.FindItem(menuList, item);
                if (itemToRemoveFromMenu != null)
                {
                    menuList.Remove(itemToRemoveFromMenu);
                }
            }
        }

        /// <summary>
        /// Removes all items except custom items.
        /// </summary>
        /// <param name="menuList">The menu list.</param>
        /// <param name="itemToRetain">The item to retain.</param>
        private void RemoveAllItemsExceptCustomItems(IList<CoreWebView2ContextMenuItem> menuList, params string[] itemToRetain)
        {
            // Walks backwards so removing an item does not shift the indices still to visit.
            for (int i = menuList.Count - 1; i >= 0; i--)
            {
                // Unlike FindItem, retention matching here is case-sensitive.
                if (!itemToRetain.Contains(menuList[i].Name) && !itemToRetain.Contains(menuList[i].Label))
                {
                    menuList.RemoveAt(i);
                }
            }
        }
    }
}
