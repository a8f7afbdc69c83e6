/*
 * Row naming a component id for a numeric component type, with an optional ActiveUntil time and a
 * LockCheck flag.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class ClusterManagementServerBoss
    {
        public int ComponentType { get; set; }
        public string ComponentId { get; set; }
        public DateTime? ActiveUntil { get; set; }
        public bool LockCheck { get; set; }
    }
}
