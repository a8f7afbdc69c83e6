namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Settings of the current user with the payload value each was set from.
    /// </summary>
    internal interface ISettingsService
    {
        string GetSettingsValue(string key);

        bool IsPayloadDataUpdated(string key, string valuePayloadPrev, bool isUserConfigurable);

        void SetSettings(string key, string value, string payloadValue, bool isUserConfigurable);
    }
}
