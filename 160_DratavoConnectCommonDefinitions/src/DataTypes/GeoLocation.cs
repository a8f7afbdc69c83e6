/*
 * Stores a point as three doubles and links each lowercase name (longitude, latitude, altitude) to
 * its property, so GetPropertyType reports double for those names and SetProperty parses text into
 * them.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Definitions.DataTypes
{
  public class GeoLocation : CompoundType
  {
    public GeoLocation() { }

    [JsonPropertyName("longitude")]
    public double Longitude { get; set; }

    [JsonPropertyName("latitude")]
    public double Latitude { get; set; }

    [JsonPropertyName("altitude")]
    public double Altitude { get; set; }

    public override bool GetPropertyType(string property, out PropertyType propertyType)
    {
      propertyType = PropertyType.@null;

      switch (property)
      {
        case "longitude":
          propertyType = PropertyType.@double;
          return true;
        case "latitude":
          propertyType = PropertyType.@double;
          return true;
        case "altitude":
          propertyType = PropertyType.@double;
          return true;
        default:
          return false;
      }
    }

    protected override void SetProperty(string property, string value)
    {
      switch (property)
      {
        case "longitude":
          // double.Parse uses the current culture and throws on text it cannot read, so "1.5" may
          // fail where the decimal separator is a comma.
          Longitude = double.Parse(value);
          break;
        case "latitude":
          Latitude = double.Parse(value);
          break;
        case "altitude":
          Altitude = double.Parse(value);
          break;
        default:
          throw new ArgumentException($"Property {property} doesn't belong to class {nameof(GeoLocation)}.");
      }
    }
  }
}
