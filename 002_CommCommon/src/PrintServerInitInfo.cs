/*
 * Defines message type 28 carrying a list of server descriptors. Each MSServerInfo writes its five
 * strings and two flags in a fixed order and reads them back in the same order. The list is
 * written with a per-item callback to Serialize and read with ReadList, which builds a new
 * MSServerInfo for each entry.
 */
using Serilog;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Logging;

namespace CommCommon
{
	public class PrintServerInitInfo : Message
	{
		private static readonly ILogger Log = new LazyLogger(typeof(PrintServerInitInfo));

		/// <summary>
		/// Starts empty so ToString gives a count of 0 on a fresh message; DeserializePayload
		/// replaces it with the list ReadList returns.
		/// </summary>
		public List<MSServerInfo> servers = new List<MSServerInfo>();

		public class MSServerInfo
        {
            public string componentId;
            public string componentMode;
            public string componentType;
            public string version;
            public bool disabled;
            public bool isValid;
            public string host;

            public void Serialize(DratavoStreamWriter writer)
			{
                writer.WriteDratavoString(componentId);
                writer.WriteDratavoString(componentMode);
                writer.WriteDratavoString(componentType);
                writer.WriteDratavoString(version);
                // The two flags sit between version and host, and Deserialize reads them at the
                // same spot.
                writer.Write(disabled);
                writer.Write(isValid);
                writer.WriteDratavoString(host);
            }

            public void Deserialize(DratavoStreamReader reader)
            {
                componentId= reader.ReadDratavoString();
                componentMode = reader.ReadDratavoString();
                componentType= reader.ReadDratavoString();
                version = reader.ReadDratavoString();
                disabled = reader.ReadBoolean();
                isValid = reader.ReadBoolean();
                host = reader.ReadDratavoString();
            }

			public override string ToString()
			{
				// Omits version and both flags.
				return $"{componentType} - {host} - {componentId} - {componentMode}";
			}
        }

        public PrintServerInitInfo() : base(28)
		{
			Clear();
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write(servers, (w,i) => i.Serialize(w));
		}

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            servers = reader.ReadList(r =>
			{
				var ret = new MSServerInfo();
				ret.Deserialize(r);
				return ret;
			});
        }
        
		public override string ToString()
		{
			return $"{nameof(PrintServerInitInfo)} {servers.Count} servers";
		}
    }
}
