using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Answers about the login, inactivity and script settings of the payload.
    /// </summary>
    public interface ISurfPayloadHelperService
    {
        bool IsLoginEnabled();

        bool IsInactivityTimeoutEnabled();

        /// <summary>
        /// Inactivity timeout in milliseconds.
        /// </summary>
        int GetInactivityTimeout();

        ScriptSettings GetScriptSettingsModel();
    }
}
