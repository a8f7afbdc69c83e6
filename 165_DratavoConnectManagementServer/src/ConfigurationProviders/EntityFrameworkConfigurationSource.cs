using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.ManagementServer.ConfigurationProviders;

internal class EntityFrameworkConfigurationSource : IConfigurationSource
{
    private readonly Action<DbContextOptionsBuilder> _optionsAction;

    public EntityFrameworkConfigurationSource(Action<DbContextOptionsBuilder> optionsAction)
    {
        _optionsAction = optionsAction;
    }

    /// <summary>
    /// The builder argument is not used. Each provider opens its own context through the stored
    /// options action.
    /// </summary>
    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new EntityFrameworkConfigurationProvider(_optionsAction);
    }
}
