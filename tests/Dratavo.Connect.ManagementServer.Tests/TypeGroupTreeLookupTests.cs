using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.Cache;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class TypeGroupTreeLookupTests
{
    [Fact]
    public void GroupMovedToAnotherParentLeavesTheOldParent()
    {
        var lookup = new TypeGroupTreeLookup();
        lookup.SetGroups(new List<(int, int?)> { (1, null), (2, null), (3, 1) });

        // Moving group 3 from parent 1 to parent 2 must remove it from 1's subgroups as well as
        // add it to 2's.
        lookup.UpdateGroupTree(3, 2);

        Assert.Empty(lookup.GetAllSubGroups(new[] { 1 }));
        Assert.Equal(new HashSet<int> { 3 }, lookup.GetAllSubGroups(new[] { 2 }));
    }
}
