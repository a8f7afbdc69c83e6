using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Loads the scripts the payload maps to a url.
    /// </summary>
    public interface IScriptLoadingService
    {
        Task LoadURLScriptFromFilesAsync(IEnumerable<string> filePaths, IScriptLoadingCallback callback);

        bool VerifyStatusAndNotify();

        void CancelAll();

        List<string> GetScriptFiles(string url);
    }
}
