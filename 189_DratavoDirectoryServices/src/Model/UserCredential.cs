using System;

namespace Dratavo.DirectoryServices.Model
{
    /// <summary>
    /// Represents a user credential for LDAP binding.
    /// </summary>
    public sealed class UserCredential
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserCredential"/> class.
        /// </summary>
        /// <param name="name">The name of the user.</param>
        /// <param name="password">The password.</param>
        public UserCredential(string name, string password)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(name));
            }
            Name = name.Trim();
            Password = password;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password { get; }
    }
}
