/*
 * Names inputs moving from one action to another, mapped old id to new id.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Database.DtdMigrationHelpers
{
    public class ActionsToModify
    {
        public string FromActionId;

        public string ToActionId;

        public Dictionary<string, string> Args;
    }
}
