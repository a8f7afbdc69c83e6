/*
 * Stores and reads string values by key through the key-value data provider. ClearLoginData resets
 * login state by writing empty strings to the token, session and endpoint keys and "False" to the
 * logout flag, which IsLogoutInProgress then reads back.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class KeyValueService : IKeyValueService
    {
        private const string _classKeyword = nameof(KeyValueService);

        private readonly IKeyValueDataProvider _dataProvider;
        private readonly ITraceLogger _traceLogger;

        public KeyValueService(IKeyValueDataProvider keyValueDataProvider, ITraceLogger logger)
        {
            _dataProvider = keyValueDataProvider ?? throw new ArgumentNullException(nameof(keyValueDataProvider));
            _traceLogger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Clear login data from db
        /// </summary>
        public void ClearLoginData()
        {
            _traceLogger.Debug($"{_classKeyword} : ClearLoginData from Db - Started");
            // Keys are overwritten with empty values, not removed.
            SetValue("RefreshToken", string.Empty);
            SetValue("AccessToken", string.Empty);
            SetValue("SessionId", string.Empty);
            SetValue("DuasEndpoint", string.Empty);
            SetValue("IsLogoutInProgress", false.ToString());
            _traceLogger.Debug($"{_classKeyword} : ClearLoginData from Db - Ended");
        }

        /// <summary>
        /// Get value by key in database
        /// </summary>
        public string GetValue(string key)
        {
            return _dataProvider.GetValue(key);
        }

        public bool IsLogoutInProgress()
        {
            // A missing, empty or unparsable value leaves flag false, so the TryParse result
            // itself is not needed. The "False" written by ClearLoginData parses back to false.
            _ = bool.TryParse(GetValue("IsLogoutInProgress"), out bool flag);
            return flag;
        }

        /// <summary>
        /// Set value in database
        /// </summary>
        public void SetValue(string key, string value)
        {
            _dataProvider.SetValue(key, value);
        }
    }
}
