/*
 * Argument type of DownloadState.CancellationCallback, holding a token.
 */
namespace Dratavo.NetStandard.Abstractions.Network
{
    public sealed class DownloadCancellation
    {
        public object Token { get; }

        public DownloadCancellation(object token) => this.Token = token;
    }
}
