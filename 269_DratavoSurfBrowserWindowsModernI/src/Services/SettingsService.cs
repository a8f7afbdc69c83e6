/*
 * Passes setting reads and writes through to the settings provider. Every method first rejects a
 * null, empty or whitespace key.
 */
using System;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class SettingsService : ISettingsService
    {
        #region Private Members

        private readonly ISettingsProvider _settingsProvider;

        #endregion Private Members

        #region Constructor/Destructor

        public SettingsService(ISettingsProvider settingsProvider)
        {
            // Set once here; all three methods depend on it.
            _settingsProvider = settingsProvider ?? throw new ArgumentNullException("settingsProvider");
        }

        #endregion Constructor/Destructor

        #region Public Methods

        public string GetSettingsValue(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("key");
            }

            return _settingsProvider.GetValue(key);
        }

        public bool IsPayloadDataUpdated(string key, string valuePayloadPrev, bool isUserConfigurable)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("key");
            }

            // valuePayloadPrev is not checked and may be null or empty when it reaches the
            // provider.
            return _settingsProvider.IsPayloadDataUpdated(key, valuePayloadPrev, isUserConfigurable);
        }

        public void SetSettings(string key, string value, string payloadValue, bool isUserConfigurable)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("key");
            }
            // Only the key is checked; value and payloadValue go to the provider as given, so the
            // provider decides whether the key is updated or created.
            _settingsProvider.UpdateOrCreateKey(key, value, payloadValue, isUserConfigurable);
        }

        #endregion Public Methods
    }
}
