/*
 * Holds one device found by ONVIF discovery: its types, service addresses, model, name and sender
 * IP. Equality covers only model, name and address, so duplicate replies can be dropped with
 * Distinct.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator.Onvif.Models
{
    public sealed class DiscoveryDevice : IEquatable<DiscoveryDevice>
    {
        public IEnumerable<string> Types { get; internal set; }
        public IEnumerable<string> XAddresses { get; internal set; }
        public string Model { get; internal set; }
        public string Name { get; internal set; }
        public IPAddress Address { get; internal set; }

        /// <summary>
        /// Types and XAddresses are ignored, so two replies that differ only there compare equal.
        /// Address is compared by calling Equals on the other device's Address, so that value must
        /// be set.
        /// </summary>
        public bool Equals(DiscoveryDevice otherDevice)
        {
            if (otherDevice == null) return false;
            if (otherDevice.Model != Model) return false;
            if (otherDevice.Name != Name) return false;
            if (!otherDevice.Address.Equals(Address)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal devices hash alike
            // when Distinct groups them.
            return HashCode.Combine(Model, Name, Address);
        }

        public override string ToString()
        {
            return $"{nameof(Model)}: {Model}, {nameof(Name)}: {Name}, {nameof(Address)}: {Address}";
        }
    }
}
