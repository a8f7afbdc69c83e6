/*
 * Factory shortcuts for DownloadState that need only a Uri and an initialization callback, filling
 * the rest with defaults.
 */
namespace Dratavo.NetStandard.Abstractions.Network
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    public static class DownloadUtils
    {
        public static DownloadState CreateState(Uri uri, Func<DownloadInitialization, Stream> initializationCallback)
        {
            // The default correlation token is a fresh Guid in "N" format: 32 hex digits with no
            // hyphens.
            return CreateState(Guid.NewGuid().ToString("N"), uri, initializationCallback);
        }

        public static DownloadState CreateState
        (
            object correlationToken,
            Uri uri,
            Func<DownloadInitialization, Stream> initializationCallback
        )
        {
            // Defaults are no cancellation, plus progress and cancellation callbacks that return
            // an already completed Task.
            return new DownloadState(
                correlationToken,
                uri,
                CancellationToken.None,
                initializationCallback,
                _ => Task.CompletedTask,
                _ => Task.CompletedTask);
        }
    }
}
