/*
 * The web session init request, made of five strings, a comma-joined host list, two version bytes
 * and three flags, which are written and read in the same order. Deserialization accepts older
 * payloads that stop after ForceOverride and sets the display and interaction flags to false.
 */
using System.Collections.Generic;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    public sealed class WebRemoteControlRequest: WebRemoteControlMessage
    {
        public string DeviceId { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string UserToken { get; set; }
        public string Keys { get; set; }
        public ICollection<string> Hosts { get; set; }

        public byte ClientVersionHigh { get; set; }
        
        public byte ClientVersionLow { get; set; }

        public bool ForceOverride { get; set; }

        public bool DisableUserDisplay { get; set; }

        public bool DisableUserInteraction { get; set; }

        protected override void SerializePayload()
        {
            using(DratavoStreamWriter writer = GetPayloadWriter())
            {
                writer.Write(DeviceId);
                writer.Write(UserName);
                writer.Write(Token);
                writer.Write(UserToken);
                writer.Write(Keys);
                // A null or empty host list is written as a null string instead of an empty joined
                // one.
                if (Hosts?.Count > 0)
                {
                    // Hosts {"a","b"} become the single string "a,b".
                    var hostsString = string.Join(",", Hosts);
                    writer.Write(hostsString);
                }
                else
                {
                    writer.WriteDratavoString(null);
                }
                // The version bytes follow the host field directly, high byte first.
                writer.Write(ClientVersionHigh);
                writer.Write(ClientVersionLow);
                writer.Write(ForceOverride);
                writer.Write(DisableUserDisplay);
                writer.Write(DisableUserInteraction);
            }
        }

        protected override void DeserializePayload()
        {
            using (DratavoStreamReader reader = GetPayloadReader())
            {
                DeviceId = reader.ReadDratavoString();
                UserName = reader.ReadDratavoString();
                Token = reader.ReadDratavoString(); 
                UserToken = reader.ReadDratavoString();
                Keys = reader.ReadDratavoString();
                var hostsString = reader.ReadDratavoString();
                // Splitting restores the list; a host containing a comma comes back as two
                // entries.
                Hosts = hostsString.Split(',');
                ClientVersionHigh = reader.ReadByte();
                ClientVersionLow = reader.ReadByte();
                ForceOverride = reader.ReadBoolean();

                // The pair is read only if at least two bytes remain, for example at position 50
                // of a 52-byte stream.
                if (reader.BaseStream.Position + 2 <= reader.BaseStream.Length)
                {
                    DisableUserDisplay = reader.ReadBoolean();
                    DisableUserInteraction = reader.ReadBoolean();
                }else
                {
                    DisableUserDisplay = false;
                    DisableUserInteraction = false;
                }
            }
        }
    }
}
