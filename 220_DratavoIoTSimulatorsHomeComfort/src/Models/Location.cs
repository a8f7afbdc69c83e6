/*
 * Models a home location with fixed address details, its thermostats, water leak detectors and
 * users. Devices and users are kept in keyed dictionaries that JSON output skips. PrepareForSend
 * checks in every device, then copies the dictionaries into the Devices and User lists that are
 * serialized, so it must run before sending. Until then both lists are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    public class Location
    {
        public Location(
            Random random,
            int locationId,
            string name)
        {
            LocationID = locationId;
            Name = name;

            // Juat for simulator purpose
            StreetAddress = "100 Example Street";

            City = "Waterloo";
            State = "Ontario";
            Country = "Canada";

            Zipcode = "A1A 1A1";

            TimeZone = "Eastern";

            DaylightSavingTimeEnabled = true;

            // The dictionaries start empty. Devices and User stay null until
            // UpdateLocationBeforeSend runs, and GeoFenceEnabled stays false.
            ThermostatsDict = new Dictionary<string, Thermostat>();
            WaterLeakDetectorDict = new Dictionary<string, WaterLeakDetector>();
            UserDict = new Dictionary<int, User>();
        }

        public int LocationID { get; set; }
        public string Name { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Zipcode { get; set; }

        [JsonIgnore]
        public Dictionary<string, Thermostat> ThermostatsDict { get; set; }

        [JsonIgnore]
        public Dictionary<string, WaterLeakDetector> WaterLeakDetectorDict { get; set; }

        /// <summary>
        /// Serialized view of the devices, rebuilt from both dictionaries on every send.
        /// </summary>
        public List<HomeComfortDevice> Devices { get; set; }

        [JsonIgnore]
        public Dictionary<int, User> UserDict { get; set; }

        public List<User> User { get; set; }

        public string TimeZone { get; set; }
        public bool DaylightSavingTimeEnabled { get; set; }
        public bool GeoFenceEnabled { get; set; }

        /// <summary>
        /// Check-in comes first so the copied lists hold the freshly drawn readings and timestamps.
        /// </summary>
        public void PrepareForSend()
        {
            foreach (var item in ThermostatsDict)
            {
                item.Value.CheckIn();
            }

            foreach (var item in WaterLeakDetectorDict)
            {
                item.Value.CheckIn();
            }

            UpdateLocationBeforeSend();
        }

        /// <summary>
        /// Can also be called alone to rebuild the lists without refreshing the devices.
        /// </summary>
        public void UpdateLocationBeforeSend()
        {
            // A new list on each call keeps repeated sends from adding the same devices twice.
            Devices = new List<HomeComfortDevice>();

            var thermostats = ThermostatsDict.Values.ToList();
            var waterLeakDetectors = WaterLeakDetectorDict.Values.ToList();

            // Thermostats are listed first, then leak detectors, each in dictionary enumeration
            // order.
            foreach (var item in thermostats)
            {
                Devices.Add(item);
            }

            foreach (var item in waterLeakDetectors)
            {
                Devices.Add(item);
            }

            User = new List<User>();
            // Takes a snapshot of the users, so later changes to UserDict show only after the next
            // call.
            User = UserDict.Values.ToList();
        }
    }
}
