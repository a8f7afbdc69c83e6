/*
 * Reads the corporate bookmark and home-screen settings from the payload configuration. It asks
 * the payload service on every call, so nothing is held here between calls.
 */
using System;
using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class CorporateBookmarkService : ICorporateBookmarkService
    {
        private readonly ISurfPayloadService _surfPayloadService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CorporateBookmarkService"/> class.
        /// </summary>
        /// <param name="surfPayloadService">The surfPayloadService object.</param>
        public CorporateBookmarkService(ISurfPayloadService surfPayloadService)
        {
            this._surfPayloadService = surfPayloadService ??
                throw new ArgumentNullException(nameof(surfPayloadService));
        }

        /// <inheritdoc cref="ICorporateBookmarkService.IsHomeScreenUrlEnabled"/>
        public bool IsHomeScreenUrlEnabled()
        {
            var payloadConfig = this._surfPayloadService.GetPayloadConfig();
            if (payloadConfig == null)
            {
                return false;
            }

            // Only an explicit true enables it. A missing CvPayloadList, BookmarkSettings or flag
            // gives false.
            return payloadConfig.CvPayloadList?.BookmarkSettings?.HomeScreenUrlEnabled == true;
        }

        /// <inheritdoc cref="ICorporateBookmarkService.GetHomeScreenUrlLink"/>
        public string GetHomeScreenUrlLink()
        {
            var payloadConfig = this._surfPayloadService.GetPayloadConfig();
            if (payloadConfig == null)
            {
                // With no payload the link is an empty string; when a level below the payload is
                // missing, the result is null instead.
                return string.Empty;
            }

            return payloadConfig.CvPayloadList?.BookmarkSettings?.HomeScreenSettings?.HomeScreenLink?.ToString();
        }

        /// <inheritdoc cref="ICorporateBookmarkService.GetAllCorporateBookmarks"/>
        public List<Bookmark> GetAllCorporateBookmarks()
        {
            var payloadConfig = this._surfPayloadService.GetPayloadConfig();
            var bookmarkSettings = payloadConfig?.CvPayloadList?.BookmarkSettings;

            var payload = new List<Bookmark>();
            // Absent or disabled bookmark settings give a new empty list. Otherwise the list held
            // in HomeScreenSettings is returned as it is.
            if (bookmarkSettings == null || !bookmarkSettings.Enabled)
            {
                return payload;
            }

            payload = payloadConfig.CvPayloadList?.BookmarkSettings?.HomeScreenSettings?.CorporateBookmarks;

            return payload;
        }
    }
}
