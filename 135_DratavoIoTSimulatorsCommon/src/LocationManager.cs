/*
 * Keeps simulated positions within a radius of 10 coordinate units of a fixed centre.
 * UpdateLocation draws a random Location. If it falls outside that radius, GetClosestLocation
 * moves it back along the line through the centre to a random distance inside the radius, keeping
 * its altitude.
 */
namespace Dratavo.IoT.Simulators.Common;

public class LocationManager
{
    private const int Region = 10;
    private Location centre;
    private Random rand;

    public LocationManager(Location centre, Random rand)
    {
        this.centre = centre;
        this.rand = rand;
    }

    public Location UpdateLocation()
    {
        Location newLocation = new Location(this.rand);
        // Plain Euclidean distance with longitude and latitude treated as flat coordinates, so the
        // radius is in degrees rather than metres.
        if (Math.Sqrt(Math.Pow(newLocation.longitude - centre.longitude, 2) + Math.Pow(newLocation.latitude - centre.latitude, 2)) > Region)
        {
            newLocation = GetClosestLocation(newLocation);
        }
        return newLocation;
    }

    public Location GetClosestLocation(Location currentLocation)
    {
        double slope = (currentLocation.latitude - centre.latitude) / (currentLocation.longitude - centre.longitude);
        // The new distance is 1 to Region, never zero, and lands on the same side of the centre as
        // the original location.
        double side = currentLocation.longitude < centre.longitude ? -1 : 1;
        // Dividing by the square root of one plus slope squared makes the point's straight-line
        // distance from the centre equal the chosen distance. For example, with slope 1 and
        // distance 10, both coordinates move 7.07 from the centre.
        double newLongitude = side * ((Region - rand.Next(0, Region))) / Math.Sqrt(1 + Math.Pow(slope, 2)) + centre.longitude;
        double newLatitude = slope * (newLongitude - centre.longitude) + centre.latitude;
        // Only latitude is clamped to the range -90 to 90, which can shift the point off the
        // chosen line.
        if (newLatitude > 90)
        {
            newLatitude = 90;
        }
        if (newLatitude < -90)
        {
            newLatitude = -90;
        }
        return new Location(newLongitude, newLatitude, currentLocation.altitude);
    }
}
