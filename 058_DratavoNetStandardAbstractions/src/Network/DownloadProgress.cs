/*
 * Argument type of DownloadState.ProgressChangedCallback, carrying bytes received against an
 * optional total. For example, 512 of 2048 is a quarter, while a null total allows no ratio.
 */
namespace Dratavo.NetStandard.Abstractions.Network
{
    public sealed class DownloadProgress
    {
        public object Token { get; }
        public ulong BytesReceived { get; }
        public ulong? TotalBytesToReceive { get; }

        public DownloadProgress(object token, ulong bytesReceived, ulong? totalBytesToReceive)
        {
            this.Token = token;
            this.BytesReceived = bytesReceived;
            this.TotalBytesToReceive = totalBytesToReceive;
        }
    }
}
