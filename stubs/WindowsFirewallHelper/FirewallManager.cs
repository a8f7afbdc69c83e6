// Stands in for the WindowsFirewallHelper package: the firewall manager, its rule collection and the rule type that
// 007's WindowsFirewallService uses. There is no Windows Firewall here, so the rules are kept in this process.
using System;
using System.Collections.Generic;

namespace WindowsFirewallHelper
{
    [Flags]
    public enum FirewallProfiles
    {
        Domain = 1,
        Private = 2,
        Public = 4
    }

    public enum FirewallAction
    {
        Block,
        Allow
    }

    public enum FirewallDirection
    {
        Inbound,
        Outbound
    }

    public sealed class FirewallProtocol
    {
        public static readonly FirewallProtocol TCP = new FirewallProtocol(6);
        public static readonly FirewallProtocol UDP = new FirewallProtocol(17);

        private FirewallProtocol(int number) => ProtocolNumber = number;

        public int ProtocolNumber { get; }
    }

    public interface IFirewallRule
    {
        string Name { get; set; }
        FirewallAction Action { get; set; }
        FirewallDirection Direction { get; set; }
        bool IsEnable { get; set; }
        FirewallProtocol Protocol { get; set; }
        FirewallProfiles Profiles { get; set; }
        ushort[] LocalPorts { get; set; }
    }

    internal sealed class FirewallPortRule : IFirewallRule
    {
        public string Name { get; set; }
        public FirewallAction Action { get; set; }
        public FirewallDirection Direction { get; set; } = FirewallDirection.Inbound;
        public bool IsEnable { get; set; } = true;
        public FirewallProtocol Protocol { get; set; }
        public FirewallProfiles Profiles { get; set; }
        public ushort[] LocalPorts { get; set; }
    }

    public sealed class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        public ICollection<IFirewallRule> Rules { get; } = new List<IFirewallRule>();

        /// <summary>
        /// Builds a rule for one local port (0 leaves the ports to be set on the rule); it is not in Rules until added.
        /// </summary>
        public IFirewallRule CreatePortRule(FirewallProfiles profiles, string name, FirewallAction action, ushort portNumber, FirewallProtocol protocol)
        {
            return new FirewallPortRule
            {
                Name = name,
                Action = action,
                Protocol = protocol,
                Profiles = profiles,
                LocalPorts = portNumber == 0 ? Array.Empty<ushort>() : new[] { portNumber }
            };
        }
    }
}
