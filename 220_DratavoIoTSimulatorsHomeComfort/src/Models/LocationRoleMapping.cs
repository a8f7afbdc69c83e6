/*
 * Links a user to a location by ID and name; when not given, the role is "Adult" and the status is
 * 1.
 */
namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class LocationRoleMapping
    {
        public LocationRoleMapping(int locationId, string locationName, string role = "Adult", int status = 1)
        {
            LocationID = locationId;
            Role = role;
            LocationName = locationName;
            Status = status;
        }

        public int LocationID { get; set; }
        public string Role { get; set; }
        public string LocationName { get; set; }
        public int Status { get; set; }
    }
}
