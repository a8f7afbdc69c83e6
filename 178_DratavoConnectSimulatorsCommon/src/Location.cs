/*
 * Holds a position as longitude, latitude and altitude, serialized under lowercase JSON names; it
 * can be built empty, from explicit values, or at random.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common;

public class Location
{
    public Location()
    {
    }

    public Location(Random random)
    {
        // Next(0, 2) returns 0 or 1, so the factor is +1 or -1. NextDouble 0.25 with Next 1 gives
        // longitude -45, within (-180, 180).
        longitude = random.NextDouble() * rangeLong * Math.Pow(-1, random.Next(0, 2));
        latitude = random.NextDouble() * rangeLat * Math.Pow(-1, random.Next(0, 2));
        // Never negative: from 0 up to just under 51000.
        altitude = random.NextDouble() * maxAlt;
    }

    [JsonConstructor]
    public Location(double longitude, double latitude, double altitude)
    {
        this.altitude = altitude;
        this.latitude = latitude;
        this.longitude = longitude;
    }

    [JsonPropertyName("longitude")]
    public double longitude { get; set; }

    [JsonPropertyName("latitude")]
    public double latitude { get; set; }

    [JsonPropertyName("altitude")]
    public double altitude { get; set; }

    private static int rangeLong = 180;
    private static int rangeLat = 90;
    private static int maxAlt = 51000;
}
