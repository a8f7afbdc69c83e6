using System;
using System.Collections.Generic;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    /// <summary>
    /// Represents PC_ADMIN Message with admin command 33. This message is send by the remote control web
    /// server to update list of viewers. This message is sent when a new viewer connects to the device
    /// </summary>
    public class ViewerListMessage : PocketCommMsg
    {
        /// <summary>
        /// Bit flags sent as a uint per viewer; values may be combined.
        /// </summary>
        public enum ViewerFlag : uint
        {
            None = 0u,

            // Applies to 8.3 and later
            Organizer = 1u,
            Controller = 1u << 1,
            // Applies to 10.1 and later
            Presenter = 1u << 2
        }

        public struct ViewerInfo
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public ViewerFlag Flags { get; set; }
            public bool Online { get; set; }
        }

        /// <summary>
        /// Defaults to true in the constructor; it is written as a single bool right after the
        /// command byte.
        /// </summary>
        public bool FullList { get; set; }

        public ICollection<ViewerInfo> Viewers { get; }

        public ViewerListMessage() : base(MessageType.PC_ADMIN)
        {
            FullList = true;
            Viewers = new List<ViewerInfo>();
        }

        /// <summary>
        /// Always adds the viewer as online; the role flags are OR-ed together, so one viewer can
        /// be organizer, controller and presenter at once.
        /// </summary>
        public void AddViewer(int id, string name, bool isOrganizer = false, bool isController = false, bool isPresenter = false)
        {
            ViewerInfo viewer = new ViewerInfo
            {
                Id = id,
                Name = name,
                Online = true
            };

            if (isOrganizer)
            {
                viewer.Flags |= ViewerFlag.Organizer;
            }

            if (isController)
            {
                viewer.Flags |= ViewerFlag.Controller;
            }

            if (isPresenter)
            {
                viewer.Flags |= ViewerFlag.Presenter;
            }

            Viewers.Add(viewer);
        }

        /// <summary>
        /// Writes viewer information on the stream: the list flag followed by
        /// the id, name, flags and online state of every viewer.
        /// </summary>
        protected override void SerializePayload()
        {
            using (DratavoStreamWriter writer = GetPayloadWriter())
            {
                if (writer == null)
                {
                    throw new ArgumentNullException(nameof(writer));
                }

                writer.Write((byte) AdminCmd.ViewerList);
                writer.Write(FullList);

                // Each viewer is written as id, name, flags (uint) and online (bool); a reader
                // must consume the fields in exactly this order.
                writer.Write(Viewers, (streamWriter, viewer) =>
                {
                    streamWriter.Write(viewer.Id);
                    streamWriter.Write(viewer.Name);
                    streamWriter.Write((uint)viewer.Flags);
                    streamWriter.Write(viewer.Online);
                });
            }
        }
    }
}
