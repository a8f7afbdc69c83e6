// Stands in for Dratavo.NotificationService.Client's Product and ProductUser models (package not served here).
using System;
using System.Net.Http.Headers;

namespace Dratavo.NotificationService.Client.Model
{
    /// <summary>
    /// The product that asks for notifications; it names itself and says how it authenticates.
    /// </summary>
    public abstract class Product
    {
        protected Product(string name, Version version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public Version Version { get; }

        public abstract AuthenticationHeaderValue GetAuthorization();
    }

    /// <summary>
    /// The user of the product that the notifications are for.
    /// </summary>
    public class ProductUser
    {
        public ProductUser(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }
    }
}
