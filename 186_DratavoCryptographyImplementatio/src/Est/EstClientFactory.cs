using System;
using Dratavo.Cryptography.Est;

namespace Dratavo.Cryptography.Implementation.Est
{
    /// <summary>
    /// Factory for creating instances of <see cref="IEstClient"/>.  
    /// </summary>
    public class EstClientFactory : IEstClientFactory
    {
        /// <summary>
        /// Each call builds a new client, so the URI and alias are checked here and can throw the
        /// constructor's argument exceptions.
        /// </summary>
        public IEstClient GetClient(Uri serviceUri, string alias)
        {
            return new EstClient(serviceUri, alias);
        }
    }
}
