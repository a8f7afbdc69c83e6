using System.Reflection;
using JetBrains.Annotations;
using Dratavo.NetStandard.Abstractions;
using System.Collections.Generic;
using System.Linq;


namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     The builder for the configuration properties.
/// </summary>
internal sealed class ConfigurationPropertiesBuilder
{
    /// <summary>
    ///     The configuration properties.
    /// </summary>
    private readonly List<ConfigurationPropertyInfo> _properties = new();
    
    /// <summary>
    ///     The method to register a new configuration property.
    /// </summary>
    /// <param name="configurationPropertyInfo">
    ///     The configuration key.
    /// </param>
    /// <returns>
    ///     The <see cref="ConfigurationPropertiesBuilder"/> instance.
    /// </returns>
    public ConfigurationPropertiesBuilder Add([NotNull] ConfigurationPropertyInfo configurationPropertyInfo)
    {
        if (configurationPropertyInfo is null)
        {
            throw new ArgumentNullException(nameof(configurationPropertyInfo));
        }
        
        // Duplicate keys are accepted here but make Build throw.
        _properties.Add(configurationPropertyInfo);
        return this;
    }

    /// <summary>
    ///     The method to register a new configuration key.
    /// </summary>
    /// <param name="key">
    ///     The configuration key.
    /// </param>
    /// <returns>
    ///     The <see cref="ConfigurationPropertiesBuilder"/> instance.
    /// </returns>
    public ConfigurationPropertiesBuilder Add(string key) =>
        Add(new ConfigurationPropertyInfo(key, false));

    /// <summary>
    ///     The method to append configuration keys base on the properties of the given type.
    /// </summary>
    /// <typeparam name="T">
    ///     The type to reflect on.
    /// </typeparam>
    /// <returns>
    ///     The <see cref="ConfigurationPropertiesBuilder"/> instance.
    /// </returns>
    public ConfigurationPropertiesBuilder Add<T>() =>
        Add(typeof(T));

    /// <summary>
    ///     The method to append configuration keys base on the properties of the given type.
    /// </summary>
    /// <param name="type">
    ///     The type to reflect on.
    /// </param>
    /// <returns>
    ///     The <see cref="ConfigurationPropertiesBuilder"/> instance.
    /// </returns>
    public ConfigurationPropertiesBuilder Add([NotNull] Type type)
    {
        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // Keys are prefixed with the type name, such as "ProxyConfiguration:Host", so the JSON
        // section has to use the class name.
        foreach (ConfigurationPropertyInfo property in GetTypeProperties(type))
        {
            Add(property);
        }

        return this;
    }

    /// <summary>
    ///     The method to build the configuration properties dictionary.
    /// </summary>
    /// <returns>
    ///     The configuration properties dictionary.
    /// </returns>
    public IReadOnlyDictionary<string, ConfigurationPropertyInfo> Build() =>
        _properties.ToDictionary(p => p.Key, p => p);

    /// <summary>
    ///     The method to convert the given type to a collection of property keys.
    /// </summary>
    /// <param name="type">
    ///     The type.
    /// </param>
    /// <returns>
    ///     The sequence of the type properties.
    /// </returns>
    private static IEnumerable<ConfigurationPropertyInfo> GetTypeProperties(Type type) =>
        type.GetProperties().SelectMany(p => GetPropertyKeys(type.Name, p));

    /// <summary>
    ///     The method to convert the given property to a collection of key paths.
    /// </summary>
    /// <param name="prefix">
    ///     The property prefix.
    /// </param>
    /// <param name="property">
    ///     The property instance.
    /// </param>
    /// <returns>
    ///     The sequence of properties, included the deep level ones.
    /// </returns>
    private static IEnumerable<ConfigurationPropertyInfo> GetPropertyKeys(string prefix, PropertyInfo property)
    {
        // Value types, strings and StringEnvelope are leaves; any other type is recursed into.
        if (IsFinalProperty(property))
        {
            // Only StringEnvelope leaves are marked encrypted, such as
            // "DatabaseConfiguration:ConnectionString" when that property has the StringEnvelope
            // type.
            yield return new ConfigurationPropertyInfo(
                key: $"{prefix}{Configuration.JsonPathSeparator}{property.Name}",
                encrypted: property.PropertyType == typeof(StringEnvelope)
            );
        }
        else
        {
            // A class with no public properties contributes no keys. A type that refers back to
            // itself recurses without end.
            foreach (PropertyInfo subProperty in property.PropertyType.GetProperties())
            {
                string subPrefix = $"{prefix}{Configuration.JsonPathSeparator}{property.Name}";
                foreach (ConfigurationPropertyInfo subKey in GetPropertyKeys(subPrefix, subProperty))
                {
                    yield return subKey;
                }
            }
        }
    }
    
    /// <summary>
    ///     The method to check if the property is a final property.
    /// </summary>
    /// <param name="property">
    ///     The property object.
    /// </param>
    /// <returns>
    ///     True, if the property is a final one; otherwise, false.
    /// </returns>
    private static bool IsFinalProperty(PropertyInfo property)
    {
        // Nullable value types count as value types, so they are leaves too.
        Type type = property.PropertyType;
        return type.IsValueType || type == typeof(string) || type == typeof(StringEnvelope);
    }
}
