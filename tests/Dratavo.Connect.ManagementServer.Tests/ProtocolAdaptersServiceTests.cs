using System.Threading.Tasks;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class ProtocolAdaptersServiceTests
{
    /// <summary>
    /// A delete request naming a cluster member and a connected standalone adapter is refused for
    /// the connected standalone adapter, as it is when that adapter is named alone.
    /// </summary>
    [Fact]
    public async Task DeleteWithClusterMemberStillRefusesConnectedStandaloneAdapter()
    {
        // The connection check runs on the in-memory cache only, before any database work.
        var inMemory = new ProtocolAdapterInMemoryService(null!, null!, null!, null!);
        inMemory.UpsertProtocolAdapters(
            new ProtocolAdapter { Id = 1, Name = "Cluster", ClusterRole = ProtocolAdapterClusterRole.Cluster },
            new ProtocolAdapter { Id = 2, Name = "Member", ClusterRole = ProtocolAdapterClusterRole.ClusterMember, ClusterProtocolAdapterId = 1 },
            new ProtocolAdapter { Id = 3, Name = "Standalone", ClusterRole = ProtocolAdapterClusterRole.NotClustered, IsConnected = true });
        var service = new ProtocolAdaptersService(null!, null!, null!, inMemory, null!, null!, null!);

        var ex = await Assert.ThrowsAsync<InvalidArgumentException>(() => service.DeleteProtocolAdaptersAsync(null!, [2, 3]));

        Assert.Equal(ErrorCode.ProtocolAdapterDeleteFailed, ex.ErrorCode);
        Assert.Equal("3", ex.Parameter);
    }
}
