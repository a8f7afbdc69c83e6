using System.Linq;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Encryption
{
    /// <summary>
    /// Service for storing data related to encryption
    /// </summary>
    public class EncryptionDatabaseService : IEncryptionDatabaseService
    {
        /// <summary>
        /// Gets the Secured Data Encryption Key
        /// </summary>
        /// <param name="context">db context used to store the key</param>
        /// <param name="name">name of the the key that is to be retrieved</param>
        /// <returns>Secured Data Encryption key stored in the database for the name given as input</returns>
        public string GetSecuredDataEncryptionKey(ApplicationDbContext context, string name) => context.DataEncryptionKeys.FirstOrDefault(key => key.Name == name)?.Value;

        /// <summary>
        /// Adds the Secured Data Encryption Key to database
        /// </summary>
        /// <param name="context">db context used to store the key</param>
        /// <param name="name">name of the the key</param>
        /// <param name="value">value of the key</param>
        public void AddSecuredDataEncryptionKey(ApplicationDbContext context, string name, string value)
        {
            // Name is the lookup key used by GetSecuredDataEncryptionKey, which returns the first
            // match, so adding a second key under an existing name does not change what is read.
            var sdek = new DataEncryptionKey
            {
                Name = name,
                Value = value
            };

            context.DataEncryptionKeys.Add(sdek);
            // Saves immediately on the given context, so any other pending changes on that context
            // are saved with the key.
            context.SaveChanges();
        }
    }
}
