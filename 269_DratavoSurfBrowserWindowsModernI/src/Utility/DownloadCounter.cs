/*
 * Keeps a plain in-memory count of downloads that never goes below zero and has no locking.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utility
{
    public class DownloadCounter : IDownloadCounter
    {
        private int _downloadCount;

        public void Increment()
        {
            _downloadCount++;
        }

        public void Decrement()
        {
            // Decrementing at zero is ignored, so extra calls leave the count at 0.
            if (_downloadCount > 0)
            {
                _downloadCount--;
            }
        }

        public void Reset()
        {
            _downloadCount = 0;
        }

        public int GetCount()
        {
            return _downloadCount;
        }
    }
}
