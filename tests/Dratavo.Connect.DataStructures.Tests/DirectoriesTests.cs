using System;
using System.Collections.Generic;
using System.Threading;
using Dratavo.Connect.Directories;
using Dratavo.Connect.Directories.Models;
using Xunit;

namespace Dratavo.Connect.DataStructures.Tests;

public class DirectoriesTests
{
    [Fact]
    public void User_groups_are_cached_until_cleared_or_expired()
    {
        var groups = new List<GroupPrincipal> { new GroupPrincipal("S-1-5-21-1-513", "CN=Operators,DC=example,DC=com", "Operators", null, null) };
        var cache = new DirectoryUserGroupsCache(TimeSpan.FromSeconds(1));

        cache.Set("S-1-5-21-1-1001", groups);
        Assert.True(cache.TryGet("S-1-5-21-1-1001", out var cached));
        Assert.Same(groups, cached);
        Assert.False(cache.TryGet("S-1-5-21-1-1002", out _));

        cache.Clear();
        Assert.False(cache.TryGet("S-1-5-21-1-1001", out _));

        cache.Set("S-1-5-21-1-1001", groups);
        Thread.Sleep(1500);
        Assert.False(cache.TryGet("S-1-5-21-1-1001", out _));
    }
}
