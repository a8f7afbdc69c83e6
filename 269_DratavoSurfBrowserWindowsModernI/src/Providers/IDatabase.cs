/*
 * Exposes the profile database path, an older path, a SqliteConnection and a settable encryption
 * key held as a nullable SecureString.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Providers
{
    internal interface IDatabase
    {

        System.Security.SecureString? SurfDbEncryptionKey { get; set; }        

        string DatabasePath { get; }

        SqliteConnection Connection { get; }

        string OldDatabasePath { get; }

        }
}
