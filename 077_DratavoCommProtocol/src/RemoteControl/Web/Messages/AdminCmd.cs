/*
 * Names one-byte admin message codes for session roles, viewers, chat, presenter control,
 * connection events and setting a help desk ticket id.
 */
namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    /// <summary>
    /// R2 Admin message types
    /// </summary>
    public enum AdminCmd : byte
    {
        ChangeOrganizer = 0x00,
        ChangeController = 0x01,
        AddViewer = 0x02,
        RemoveViewer = 0x03,
        ChangePresenter = 0x04,
        /// <summary>
        /// Codes jump from 0x04 to 0x0A; a byte with no member, such as 0x05, still casts to
        /// AdminCmd but has no name.
        /// </summary>
        ChangeControllerRequest = 0x0A,
        ChangePresenterRequest = 0x0B,
        Chat = 0x14,
        JoinSessionRequest = 0x1E,
        Event = 0x1F,
        MultiviewInfo = 0x20,
        ViewerList = 0x21,
        StartPresenter = 0x32,
        StopPresenter = 0x33,
        PausePresenter = 0x34,
        ResumePresenter = 0x35,
        OrganizerChanged = 0x3C,
        ControllerChanged = 0x3D,
        PresenterChanged = 0x3E,
        DeviceDisconnected = 0x46,
        DeviceReconnected = 0x47,
        OrganizerDisconnected = 0x48,
        OrganizerReconnected = 0x49,
        HelpDeskSetTicketId = 0x50
    }
}
