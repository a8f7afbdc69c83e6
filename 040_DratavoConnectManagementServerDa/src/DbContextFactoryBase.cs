/*
 * Turns a SQL Server connection string into context options with lazy-loading proxies; options
 * stay null until SetConnectionString runs.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.ManagementServer.Database
{
    public class DbContextFactoryBase<T> where T : DbContext
    {
        protected DbContextOptions dbContextOptions { get; private set; }
        
        public void SetConnectionString(string connStr)
        {
            // Parsing through the builder makes an unknown keyword throw ArgumentException here
            // rather than at the first query.
            var builder = new SqlConnectionStringBuilder(connStr);
            dbContextOptions = GetDbContextOptions(builder.ConnectionString);
        }
        protected DbContextOptions<T> GetDbContextOptions(string connStr)
        {
            return new DbContextOptionsBuilder<T>()
                .UseLazyLoadingProxies()
                .UseSqlServer(connStr)
                .Options;
        }
    }
}
