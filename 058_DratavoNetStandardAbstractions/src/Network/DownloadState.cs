/*
 * Bundles what one download needs: a correlation token, the source Uri, a CancellationToken and
 * three callbacks. The initialization callback receives a DownloadInitialization and returns a
 * Stream. The progress and cancellation callbacks receive DownloadProgress and
 * DownloadCancellation and return Tasks. An instance is the sole argument of the ResourceDownload
 * delegate.
 */
namespace Dratavo.NetStandard.Abstractions.Network
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class DownloadState
    {
        public object            CorrelationToken { get; }                                                               
        public Uri               Uri              { get; }                                                               
        public CancellationToken CancellationToken     { get; }                                                               

        public Func<DownloadInitialization,  Stream> InitializationCallback  { get; }
        public Func<DownloadProgress,        Task>   ProgressChangedCallback { get; }
        public Func<DownloadCancellation,    Task>   CancellationCallback    { get; }                                             

        /// <summary>
        /// The Uri and all three callbacks are required and throw ArgumentNullException when null.
        /// The correlation token may be null, and the CancellationToken may be
        /// CancellationToken.None, as DownloadUtils passes.
        /// </summary>
        public DownloadState(object correlationToken, Uri uri, CancellationToken cancellationToken, Func<DownloadInitialization, Stream> initializationCallback, Func<DownloadProgress, Task> progressChangedCallback, Func<DownloadCancellation, Task> cancellationCallback)
        {                                                                                               
            this.CorrelationToken  = correlationToken;
            this.Uri               = uri ?? throw new ArgumentNullException(nameof(uri));
            this.CancellationToken = cancellationToken;
            this.InitializationCallback  = initializationCallback ?? throw new ArgumentNullException(nameof(initializationCallback));
            this.ProgressChangedCallback = progressChangedCallback ?? throw new ArgumentNullException(nameof(progressChangedCallback));
            this.CancellationCallback    = cancellationCallback    ?? throw new ArgumentNullException(nameof(cancellationCallback));
        }
    }
}
