using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace Dratavo.CloudLinkAgent.NetCore.AppConfig
{
    /// <summary>
    /// Simplify the assembly fully qualified name to ignore the version number.
    /// This is something that were erased from the configuration by default when using the CloudLink agent client as a nuget package,
    /// causing it to fail as the types could not be converted.
    /// </summary>
    public class VersionInvariantTypeNameConverter : ConfigurationConverterBase
    {
        private readonly TypeNameConverter _typeNameConverter = new();

        /// <inheritdoc />
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The version part is removed before the standard converter resolves the name, so a
            // configured type still loads when its assembly version differs.
            return _typeNameConverter.ConvertFrom(context, culture, ToVersionInvariant((string)value!));
        }

        /// <inheritdoc />
        public override object? ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            string? result = null;

            if (value != null)
            {
                // Written names also omit the version, so saved configuration stays version-free.
                result = ToVersionInvariant(((Type)value).AssemblyQualifiedName);
            }

            return result;
        }

        private static string? ToVersionInvariant(string? typeName)
        {
            if (typeName == null)
            {
                return null;
            }

            var parts = typeName
                .Split(',')
                .ToList()
                .Where(s => !s.Contains("Version="))
                .ToArray();

            return string.Join(",", parts);
        }
    }
}
