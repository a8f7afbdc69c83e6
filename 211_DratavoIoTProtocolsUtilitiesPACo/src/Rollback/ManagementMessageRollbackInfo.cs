using Newtonsoft.Json;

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
        /// type check below then fails.
        /// </summary>
        public object RollbackInfo { get; set; }

        public T GetRollbackInfoAsType<T>()
        {
            // Only a direct type match succeeds; no conversion is tried, and a mismatch returns
            // default(T).
            if (RollbackInfo is T rollbackInfoAsType)
            {
                return rollbackInfoAsType;
            }

            return default;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
