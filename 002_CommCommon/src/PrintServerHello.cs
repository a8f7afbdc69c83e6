/*
 * Defines message type 26 carrying one string, which ToString includes after a fixed prefix.
 */
using Dratavo.Comm.Protocol;

namespace CommCommon
{
	public class PrintServerHello : Message
	{
		public string Message { get; set; }

		public PrintServerHello() : base(26)
		{
			Clear();
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.WriteDratavoString(Message);
		}

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			Message = reader.ReadDratavoString();
		}
        
		public override string ToString()
		{
			return "PrintServerHello msg:" + Message;
		}
    }
}
