/*
 * Configuration source that holds the connection string and gives it to a new
 * AdoAppConfigurationProvider on each build, so each build reads the database again.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.LoggingService.SelfHost.Configuration
{
    internal class AdoAppConfigurationSource : IConfigurationSource
    {
        private string _connectionString;

        public AdoAppConfigurationSource(string connectionString)
        {
            _connectionString = connectionString;
        }

        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            return new AdoAppConfigurationProvider(_connectionString);
        }
    }
}
