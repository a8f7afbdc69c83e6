/*
 * Argument type of DownloadState.InitializationCallback. A null TotalBytesToReceive means no total
 * is supplied.
 */
namespace Dratavo.NetStandard.Abstractions.Network
{
    public sealed class DownloadInitialization
    {
        public object Token { get; }
        public ulong? TotalBytesToReceive { get; }

        public DownloadInitialization(object token, ulong? totalBytesToReceive)
        {
            this.Token = token;
            this.TotalBytesToReceive = totalBytesToReceive;
        }
    }
}
