using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.IoT.Protocols.Utilities.PACommon.Rollback
{
    public class ManagementMessageRollbackInfo
    {
        [JsonConstructor]
        public ManagementMessageRollbackInfo()
        {
        }

        public ManagementMessageRollbackInfo(RollbackOperation rollbackOperation, object rollbackInfo)
        {
            RollbackOperation = rollbackOperation;
            RollbackInfo = rollbackInfo;
        }

        public RollbackOperation RollbackOperation { get; set; }

        /// <summary>
        /// After a JSON round trip this is typically a JToken rather than the original type, so the
        /// typed getter below converts it.
        /// </summary>
        public object RollbackInfo { get; set; }

        public T GetRollbackInfoAsType<T>()
        {
            // A direct type match is returned as is, a JToken is converted, and any other
            // mismatch returns default(T).
            if (RollbackInfo is T rollbackInfoAsType)
            {
                return rollbackInfoAsType;
            }

            if (RollbackInfo is JToken rollbackInfoToken)
            {
                return rollbackInfoToken.ToObject<T>();
            }

            return default;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
