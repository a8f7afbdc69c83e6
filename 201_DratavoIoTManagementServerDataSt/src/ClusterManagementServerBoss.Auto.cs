/*
 * Holds a component id for a ComponentType, which is a plain int here, with an optional
 * ActiveUntil time and a LockCheck flag.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures
{

    public class ClusterManagementServerBoss
    {

        public int ComponentType
        {
            get; set;
        }

        public string ComponentId
        {
            get; set;
        }

        public DateTime? ActiveUntil
        {
            get; set;
        }

        public bool LockCheck
        {
            get; set;
        }

    }

}
