using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dratavo.IoT.NetStandardCommon
{
    public static class MessageSerializer<T>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //data members missing from the payload shouldn't cause a failure, just don't set them.
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new DefaultContractResolver() { IgnoreSerializableAttribute = false },
            Error = HandleError
        };

        public static string SerializeToJson(T o)
        {
            return JsonConvert.SerializeObject(o, Settings);
        }

        public static T DeserializeFromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static T Clone(T original)
        {
            return DeserializeFromJson(SerializeToJson(original));
        }

        private static void HandleError(object sender, ErrorEventArgs errorArgs)
        {
            if (errorArgs.CurrentObject == errorArgs.ErrorContext.OriginalObject)
            {
                Log.Warn("Json Serialization", errorArgs.ErrorContext.Error);
            }

            errorArgs.ErrorContext.Handled = true;
        }
    }
}
