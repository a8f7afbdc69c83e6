namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Values kept by key in the profile database (login tokens and flags).
    /// </summary>
    public interface IKeyValueService
    {
        void ClearLoginData();

        string GetValue(string key);

        bool IsLogoutInProgress();

        void SetValue(string key, string value);
    }
}
