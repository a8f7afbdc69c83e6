using System.Configuration;

namespace Dratavo.CloudLinkAgent.NetCore.AppConfig
{
    /// <summary>
    /// Base configuration section that is also writeable (<see cref="IsReadOnly"/> always return false).
    /// </summary>
    /// <seealso cref="System.Configuration.ConfigurationSection" />
    /// <seealso cref="INamed" />
    public abstract class WritableConfigurationSection: ConfigurationSection, INamed
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="WritableConfigurationSection" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentException">name</exception>
        protected WritableConfigurationSection(string name)
        {
            // Empty or whitespace names are rejected so Name is always usable as a section
            // identifier.
            if (string.IsNullOrWhiteSpace(name))
            {
                // The parameter name is passed as the exception message, not as the paramName
                // argument.
                throw new ArgumentException(nameof(name));
            }

            Name = name;
        }

        /// <summary>
        ///     Gets the name of the schema.
        /// </summary>
        /// <value>
        ///     The name of the schema.
        /// </value>
        public string Name { get; }

        /// <summary>
        ///     Gets a value indicating whether this <see cref="WritableConfigurationSection" /> is read only.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public override bool IsReadOnly() => false;
    }
}
