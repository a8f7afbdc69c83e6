/*
 * Configuration source that passes its stored DbContext options callback to a new
 * EntityFrameworkConfigurationProvider each time Build is called. It is registered through
 * AddConfigurationFromDb.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.FileStoreService.ConfigurationProviders;

internal class EntityFrameworkConfigurationSource : IConfigurationSource
{
    private readonly Action<DbContextOptionsBuilder> _optionsAction;

    public EntityFrameworkConfigurationSource(Action<DbContextOptionsBuilder> optionsAction)
    {
        _optionsAction = optionsAction;
    }

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new EntityFrameworkConfigurationProvider(_optionsAction);
    }
}
