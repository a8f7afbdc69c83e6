namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Receives the outcome of loading one script file: exactly one call per file.
    /// </summary>
    public interface IScriptLoadingCallback
    {
        void OnSuccess(string content);

        void OnFailed();

        void OnCancelled();
    }
}
