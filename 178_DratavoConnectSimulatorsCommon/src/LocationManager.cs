/*
 * Produces simulated positions that stay near a fixed centre. A random Location is kept if its
 * plain longitude/latitude distance from the centre is within Region; otherwise it is pulled back
 * onto the line joining it to the centre. The centre and the Random are supplied once and reused
 * by every call.
 */
using System;

namespace Dratavo.Connect.Simulators.Common;
public class LocationManager
{
    const int Region = 10;
    Location centre;
    Random rand;
    public LocationManager(Location centre, Random rand) 
    { 
        this.centre = centre;
        this.rand = rand;
    }

    public Location UpdateLocation() 
    {
        var newLoc = new Location(rand);
        // Distance is taken in degrees, not along the globe: an offset of (6, 8) gives 10, which
        // is not above Region, so that point is kept.
        if (Math.Sqrt(Math.Pow((newLoc.longitude - centre.longitude), 2) + Math.Pow((newLoc.latitude - centre.latitude), 2)) > Region) 
        {
            newLoc = GetClosestLocation(newLoc);
        }
        return newLoc;
    }

    public Location GetClosestLocation(Location currentLocation) 
    {
        // This is the slope of the line from the centre through the point; the new point is placed
        // on that same line.
        var gradient = (currentLocation.latitude - centre.latitude) / (currentLocation.longitude - centre.longitude);
        // Picks a distance of 1 to Region along the line through the centre, on the same side as
        // the point; with Region 10 and a draw of 3, distance is 7.
        var side = currentLocation.longitude < centre.longitude ? -1 : 1;
        var newLongitude = side * ((Region - rand.Next(0, Region)) / (Math.Sqrt(1 + Math.Pow(gradient, 2)))) + centre.longitude;
        var newLatitude = gradient * (newLongitude - centre.longitude) + centre.latitude;

        // Only latitude is clamped into -90..90. Altitude is carried over unchanged from the
        // input.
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
