/*
 * Lists input ids to drop wherever the named action appears.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Database.DtdMigrationHelpers
{
    public class ArgumentsToRemove
    {
        public List<string> Args;
        public string ActionId;
    }
}
