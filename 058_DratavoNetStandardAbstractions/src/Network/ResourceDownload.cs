/*
 * Asynchronous delegate that takes a DownloadState describing one download.
 */
namespace Dratavo.NetStandard.Abstractions.Network
{
    using System.Threading.Tasks;

    public delegate Task ResourceDownload(DownloadState downloadState);
}
