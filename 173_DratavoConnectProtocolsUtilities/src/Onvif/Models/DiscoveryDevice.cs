/*
 * Holds what ONVIF discovery learned about one device and lets two partial records for the same
 * device be compared and combined. Equals checks only identity fields, while MergeWith folds
 * another record's values into this one.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models
{
    public sealed class DiscoveryDevice : IEquatable<DiscoveryDevice>
    {
        public IEnumerable<string>? Types { get; internal set; }

        public IEnumerable<string>? XAddresses { get; internal set; }

        public string? Model { get; internal set; }

        public string? Name { get; internal set; }

        public IPAddress? Address { get; internal set; }

        public string? MacAddress { get; internal set; }

        public bool HttpsAvailable { get; internal set; }

        public string? Serial { get; internal set; }

        /// <summary>
        /// Types, XAddresses and HttpsAvailable are not compared, so two records that differ only
        /// in those count as equal.
        /// </summary>
        public bool Equals(DiscoveryDevice? otherDevice)
        {
            if (otherDevice == null)
            {
                return false;
            }

            if (otherDevice.Model != Model)
            {
                return false;
            }

            if (otherDevice.Name != Name)
            {
                return false;
            }

            // The static object.Equals is used because Address may be null; two null addresses
            // compare equal, and IPAddress compares by value.
            if (!Equals(otherDevice.Address, Address))
            {
                return false;
            }

            if (otherDevice.MacAddress != MacAddress)
            {
                return false;
            }

            if (otherDevice.Serial != Serial)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return $"{nameof(Model)}: {Model}, {nameof(Name)}: {Name}, " +
                   $"{nameof(Address)}: {Address}, {nameof(MacAddress)}: {MacAddress}, " +
                   $"{nameof(HttpsAvailable)}: {HttpsAvailable}, {nameof(Serial)}: {Serial}";
        }

        /// <summary>
        /// A non-empty value from other replaces the current one, and an empty or null one keeps
        /// it; for example, Name "Cam" merged with other.Name "" stays "Cam". HttpsAvailable
        /// becomes true if either side is true.
        /// </summary>
        public void MergeWith(DiscoveryDevice other)
        {
            Name = string.IsNullOrEmpty(other.Name) ? Name : other.Name;
            Model = string.IsNullOrEmpty(other.Model) ? Model : other.Model;
            MacAddress = string.IsNullOrEmpty(other.MacAddress) ? MacAddress : other.MacAddress;
            Serial = string.IsNullOrEmpty(other.Serial) ? Serial : other.Serial;
            HttpsAvailable = HttpsAvailable || other.HttpsAvailable;
            Types = MergeList(Types, other.Types);
            XAddresses = MergeList(XAddresses, other.XAddresses);
        }

        /// <summary>
        /// When one side is null, returns the other side unchanged. Otherwise it concatenates
        /// lazily with Concat and keeps duplicates, so merging twice with the same lists repeats
        /// entries.
        /// </summary>
        private static IEnumerable<T>? MergeList<T>(IEnumerable<T>? first, IEnumerable<T>? second)
        {
            if (first == null)
            {
                return second;
            }

            return second == null ? first : first.Concat(second);
        }
    }
}
