/*
 * Looks up a profile property's PropertyType by its identifier; the result is nullable.
 */
namespace Dratavo.Connect.Common.Definitions
{
  using Dratavo.Connect.Common.Definitions.DataTypes;

  public interface IDevicePropertyTypeResolver
  {
    PropertyType? GetProfilePropertyTypeById(string profilePropertyId);
  }
}
