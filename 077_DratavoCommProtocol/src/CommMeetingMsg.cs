/*
 * Message of type 5 for meeting events: a timestamp, a command, the acting user's id and name, and
 * a free text, serialized and read back in that order.
 */
using System;

namespace Dratavo.Comm.Protocol
{
    public sealed class CommMeetingMsg : Message
    {
        [MessageLog()]
        public DateTime EventTime { get; set; }

        [MessageLog()]
        public CommMeetingMsg.MeetingCommand Command { get; set; }

        public Guid UserId { get; set; }

        [MessageLog()]
        public string UserName { get; set; }

        [MessageLog()]
        public string Message { get; set; }

        public CommMeetingMsg() : base(5)
        {
            this.Clear();
        }

        public override void Clear()
        {
            base.Clear();
            // A new or cleared message is stamped with the current UTC time. Command is not reset,
            // so a reused message keeps its previous command.
            this.EventTime = DateTime.UtcNow;
            this.UserId = Guid.Empty;
            this.UserName = null;
            this.Message = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(this.EventTime);
            // The command goes on the wire as a 32-bit unsigned value.
            writer.Write((uint)this.Command);
            writer.Write(this.UserId);
            writer.WriteDratavoString(this.UserName);
            writer.WriteDratavoString(this.Message);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            this.EventTime = reader.ReadDateTime();
            this.Command = (CommMeetingMsg.MeetingCommand)reader.ReadUInt32();
            this.UserId = reader.ReadGuid();
            this.UserName = reader.ReadDratavoString();
            this.Message = reader.ReadDratavoString();
        }

        /// <summary>
        /// Commands are grouped in blocks of ten, and members without a value follow the previous
        /// one: ControllerRequest is 10, PresenterRequest is 11, and PresenterStart to
        /// PresenterResume are 50 to 53. Changing a value changes what is sent.
        /// </summary>
        public enum MeetingCommand : uint
        {
            ChangeOrganizer,
            ChangePermission,
            ChangePresenter,
            RemoveViewer,
            ResetPermission,
            ControllerRequest = 10U,
            PresenterRequest,
            Chat = 20U,
            Event = 30U,
            GetAllViewers = 40U,
            GetNewViewers,
            RemoveViewers,
            PresenterStart = 50U,
            PresenterStop,
            PresenterPause,
            PresenterResume,
            OnMultiviewEnable = 60U,
            OnOrganizerChanged,
            OnControllerChanged,
            OnPresenterChanged,
            OnDeviceDisconnected = 70U,
            OnDeviceReconnected,
            OnOrganizerDisconnected,
            OnOrganizerReconnected,
        }
    }
}
