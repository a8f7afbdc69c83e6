/*
 * Defines the numeric codes of the remote control protocol as enums: administrative session
 * commands, command identifiers, login result codes, and bit flags for capabilities, message
 * framing and session options. The byte-backed enums hold values up to 255, and the flag enums are
 * combined with bitwise OR. LoginMessage compares the byte it reads against PCR_CODE.PCR_OK to
 * decide whether system information follows.
 */
namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    /// Members without an explicit value take the previous value plus one, so ChangeController is
    /// 1, ChangePresenterRequest is 11 and DeviceReconnected is 71; inserting a member inside a run
    /// renumbers everything after it up to the next explicit value.
    /// </summary>
    public enum ADMIN_CMD : byte
    {
        ChangeOrganizer = 0,
        ChangeController,
        AddViewer,
        RemoveViewer,
        ChangePresenter,
        ChangeControllerRequest = 10,
        ChangePresenterRequest,
        Chat = 20,
        /// <summary>
        /// 0x1E is 30, so Event at 31 continues the run numerically.
        /// </summary>
        JoinSessionRequest = 0x1E,
        Event = 31,
        MultiviewInfo = 32,
        ViewerList = 33,
        StartPresenter = 50,
        StopPresenter,
        PausePresenter,
        ResumePresenter,
        OrganizerChanged = 60,
        ControllerChanged,
        PresenterChanged,
        DeviceDisconnected = 70,
        DeviceReconnected,
        OrganizerDisconnected,
        OrganizerReconnected,
        HelpDeskSetTicketId = 80
    }
    /// <summary>
    /// Values are grouped in blocks restarted by explicit numbers; for example PC_SENDKEY is 40, so
    /// PC_CTRLED_ALTED_SENDKEY is 45 and PC_DOS_SEND_FILE is 101. Being byte-backed, every value
    /// must fit in 0 to 255, and PC_RESERVED_CMD takes the maximum.
    /// </summary>
    public enum PKK_CMD : byte
    {
        PC_STOP,
        PC_INIT,
        PC_LOGIN,
        PC_SEND_ACCESS,
        PC_PING,
        PC_PONG,
        PC_SEND_BLOB,
        PC_IS_CMD_SUPPORTED,
        PC_PROTO_CHECK,
        PC_TH_ACK,
        PC_RCPAUSE,
        PC_RCRESUME,
        PC_ADMIN,
        PC_SET_PERMISSION,
        PC_GETSYSINFO = 20,
        PC_GET_DEVICE_VER,
        PC_QUERY_DEVICE,
        PC_RESET,
        PC_HARDRESET,
        PC_TURNOFF,
        PC_GET_DEV_ID,
        PC_SET_DATE,
        PC_SENDKEY = 40,
        PC_SHIFTED_SENDKEY,
        PC_CTRLED_SENDKEY,
        PC_POSTKEY,
        PC_POSTKEY_EX,
        PC_CTRLED_ALTED_SENDKEY,
        PC_APPBUTTON,
        PC_MOUSE_EVENT,
        PC_LASERPOINTEREVENT,
        PC_TOUCH_EVENT,
        PC_FULLSCREEN = 60,
        PC_DELTASCREEN,
        PC_RESTART,
        PC_GETSERVICELIST = 65,
        PC_STARTSERVICE,
        PC_STOPSERVICE,
        PC_GETTSKLIST = 70,
        PC_KILLTSK,
        PC_LAUNCHTSK,
        PC_GETTSKSTAT,
        PC_GETTHRANDMODLISTS,
        PC_GETTHREADTIMES,
        PC_SHELL_EXECUTE,
        PC_INVOKE_KB_FUNC_CMD,
        PC_SWITCH_APP,
        PC_GETAPPICON,
        PC_REG_GET_FOLDERS = 80,
        PC_REG_GET_VALUES,
        PC_REG_SET,
        PC_REG_GET_VALUE,
        PC_REG_GET_REGFILE,
        PC_REG_SET_REGFILE,
        PC_REG_FIND,
        PC_DOS_ATTRIB = 90,
        PC_DOS_CD,
        PC_DOS_DIR,
        PC_DOS_SEARCH,
        PC_DOS_HAS_CHILD_DIRS,
        PC_DOS_DEL,
        PC_DOS_PK2PK_COPY,
        PC_DOS_PK2PK_MOVE,
        PC_DOS_MKDIR,
        PC_DOS_RMDIR,
        PC_DOS_RENAME,
        PC_DOS_SEND_FILE,
        PC_DOS_GET_FILE,
        PC_DOS_SEND_FILE_DATA,
        PC_DOS_GET_FILE_DATA,
        PC_DOS_GETFILEPROPERTIES,
        PC_DOS_SETFILEPROPERTIES,
        PC_DOS_EMPTY_FOLDER,
        PC_DOS_SETFILETIME,
        PC_DOS_GET_FREESPACE,
        PC_INI_WRITEPROFSTRING,
        PC_REPLACETXT_CMD,
        PC_CANCEL_ASYNC,
        PC_SEND_CLIP_TEXT = 120,
        PC_AUTO_SYNC_CLIP,
        PC_ASYNC_SEND_CLIP_TEXT,
        PC_START_KEY_CAPTURE = 125,
        PC_STOP_KEY_CAPTURE,
        PC_KEY_CAPTURE,
        PC_EVAL_MACRO,
        PC_SHOW_MESSAGEBOX,
        PC_SHOW_TEXT,
        PC_CHAT_MESSAGE,
        PC_UNINSTALL_CAB = 140,
        PC_SET_WIPE_FLAG,
        PC_SEND_SMS,
        PC_SMS_REPORT_PN,
        PC_IMPORT,
        PC_XML_CONFIG_CMD,
        PC_ZERO_CONFIG_CMD,
        PC_REG_DLL,
        PC_DELETE,
        PC_GETSERVICEBOOK = 160,
        PC_DEVICE2DESK_NOTIFICATION,
        PC_UPDATE_AGENT = 163,
        PC_DESK2DEVICE_MESSAGE_CMD,
        PC_PHONE_DIAL,
        PC_FS_GET_EXPORT = 180,
        PC_LOCK_DEVICE,
        PC_OEM_SETTINGS_CMD,
        PC_ITCSS_CONFIG_CMD,
        PC_ANDROID_ACTIVITY_MANAGEMENT = 200,
        PC_RESERVED_CMD = 255
    }
    /// <summary>
    /// LoginMessage reads system information only when the received byte equals PCR_OK; any other
    /// code leaves SysInfo unread.
    /// </summary>
    public enum PCR_CODE : byte
    {
        PCR_OK = 0,
        PCR_VER_ERROR = 3,
        PCR_LOGIN_REJECTED = 6,
        PCR_ALREADY_CONNECTED = 10
    }
    /// <summary>
    /// Each member is a single bit so they combine with bitwise OR; PKK_SCREEN_INFO and
    /// PKK_MODEL_INFO have the same bit values as the screen and model payload flags of
    /// WebInitRcSessionMessageResponse.
    /// </summary>
    [System.Flags]
    public enum PKK_FLAGS
    {
        PKK_SCREEN_INFO = 1,
        PKK_MODEL_INFO = 2,
        PKK_SYS_INFO = 4,
        PKK_LOGIN_REQUIRED = 0x40,
        PKK_AVOID_SUSPEND = 0x80
    }
    /// <summary>
    /// Single-bit flags; for example a compressed request carrying a request id is PCMF_COMPRESSED
    /// | PCMF_IS_REQUEST | PCMF_HAS_REQID = 0x25.
    /// </summary>
    [System.Flags]
    public enum PCMF_FLAGS
    {
        PCMF_COMPRESSED = 1,
        PCMF_ENCRYPTED = 2,
        PCMF_IS_REQUEST = 4,
        PCMF_IS_RESPONSE = 8,
        PCMF_HAS_ERRORCODE = 0x10,
        PCMF_HAS_REQID = 0x20,
        PCMF_GZIPCOMPRESSED = 0x40,
        PCMF_MORE_DATA = 0x80
    }
    [System.Flags]
    public enum RCF_FLAGS
    {
        RCF_SOFT_RESET = 1,
        RCF_FORCE_RC = 2,
        RCF_DEVICE_PROJECTION = 8,
        RCF_PC_COMMANDS = 0x10,
        RCF_SCREEN_INFO = 0x20,
        RCF_MODEL_INFO = 0x40,
        /// <summary>
        /// 16777216, 33554432 and 134217728 are bits 24, 25 and 27.
        /// </summary>
        RCF_REVERSED_IMAGE = 16777216,
        RCF_COMPRESSED_JFIF = 33554432,
        RCF_ACK_REQUIRED = 134217728
    }
}
