namespace Dratavo.Comm.Protocol.RemoteControl
{
    /// <summary>
    /// The list of every PQSM message type used by the RC communicator.
    /// </summary>
    public enum MessageType : int
    {
        /// <summary>
        /// PC_UNDEF is negative, which ProxyContext consumes without forwarding; it also marks a
        /// message whose type is set during Deserialize.
        /// </summary>
        PC_UNDEF = -1,
        /// <summary>
        /// ProxyContext treats type 0 and PC_DELTASCREEN (61) as messages that do not unblock a
        /// kept device connection.
        /// </summary>
        PC_STOP = 0,// stop/abort
        PC_INIT = 1,// initialization
        PC_LOGIN = 2,// login to 3rd party logon dialog
        PC_SEND_ACCESS = 3,// issue access dialog
        PC_PING = 4,// check liveliness of the partner
        PC_PONG = 5,// response to ping
        PC_SEND_BLOB = 6,// send some binary data
        PC_IS_CMD_SUPPORTED = 7,// check command support on the partner
        PC_PROTO_CHECK = 8,// check for protocol support
        PC_TH_ACK = 9,// acknowledge the thumbnail message
        PC_RCPAUSE = 10,// pause user 1 events (w/ plugin)
        PC_RCRESUME = 11,  // resume user 1 events (w/ plugin)
        /// <summary>
        /// One type carries several admin commands, told apart by the first payload byte, as in the
        /// viewer list and organizer change messages.
        /// </summary>
        PC_ADMIN = 12, // Web Based Remote Control
        PC_SET_PERMISSION = 13,

        PC_GETSYSINFO = 20,// send system info request
        PC_GET_DEVICE_VER = 21,
        PC_QUERY_DEVICE = 22,
        PC_RESET = 23,
        PC_HARDRESET = 24,
        PC_TURNOFF = 25,
        PC_GET_DEV_ID = 26,
        PC_SET_DATE = 27,

        PC_SENDKEY = 40,// TriggerKey: Raw key
        PC_SHIFTED_SENDKEY = 41,// send Key while shifted
        PC_CTRLED_SENDKEY = 42,// send Key while controled
        PC_POSTKEY = 43,// TriggerKey2: Standard posting, standalone KB+Mouse
        PC_POSTKEY_EX = 44,// TriggerKey3:  Extended posting (w/ PKK_CHAR_IS_SCANCODE)
        PC_CTRLED_ALTED_SENDKEY = 45,// Ctrled+Ished
        PC_APPBUTTON = 46,// state is an app button
        PC_MOUSE_EVENT = 47,// state is V1000 mouse event
        PC_LASERPOINTEREVENT = 48,// state is V1000 laser pointer event
        PC_TOUCH_EVENT = 49,// state is V1000 touch event

        PC_FULLSCREEN = 60,// request a full screen
        PC_DELTASCREEN = 61,// request for a delta update
        PC_RESTART = 62,// web remote control restart

        PC_GETSERVICELIST = 65,
        PC_STARTSERVICE = 66,//depricated
        PC_STOPSERVICE = 67,//depricated

        PC_GETTSKLIST = 70,
        PC_KILLTSK = 71,
        PC_LAUNCHTSK = 72,
        PC_GETTSKSTAT = 73,
        PC_GETTHRANDMODLISTS = 74,
        PC_GETTHREADTIMES = 75,
        PC_SHELL_EXECUTE = 76,
        PC_INVOKE_KB_FUNC_CMD = 77,
        PC_SWITCH_APP = 78,
        PC_GETAPPICON = 79,

        PC_REG_GET_FOLDERS = 80,// registry support
        PC_REG_GET_VALUES = 81,
        PC_REG_SET = 82,
        PC_REG_GET_VALUE = 83,
        PC_REG_GET_REGFILE = 84,
        PC_REG_SET_REGFILE = 85,
        PC_REG_FIND = 86,

        PC_DOS_ATTRIB = 90,// file manager commands
        PC_DOS_CD = 91,
        PC_DOS_DIR = 92,
        PC_DOS_SEARCH = 93,
        PC_DOS_HAS_CHILD_DIRS = 94,
        PC_DOS_DEL = 95,
        PC_DOS_PK2PK_COPY = 96,
        PC_DOS_PK2PK_MOVE = 97,
        PC_DOS_MKDIR = 98,
        PC_DOS_RMDIR = 99,
        /// <summary>
        /// Shares value 100 with the web init id; the message signature tells them apart.
        /// </summary>
        PC_DOS_RENAME = 100,
        PC_DOS_SEND_FILE = 101,
        PC_DOS_GET_FILE = 102,
        PC_DOS_SEND_FILE_DATA = 103,
        PC_DOS_GET_FILE_DATA = 104,
        PC_DOS_GETFILEPROPERTIES = 105,
        PC_DOS_SETFILEPROPERTIES = 106,
        PC_DOS_EMPTY_FOLDER = 107,
        PC_DOS_SETFILETIME = 108,
        PC_DOS_GET_FREESPACE = 109,
        PC_INI_WRITEPROFSTRING = 110,
        PC_REPLACETXT_CMD = 111,
        PC_CANCEL_ASYNC = 112,
        PC_DOS_ZIP_FILE = 113,

        PC_SEND_CLIP_TEXT = 120,// send clip text message
        PC_AUTO_SYNC_CLIP = 121,// auto sync. clipboard message
        PC_ASYNC_SEND_CLIP_TEXT = 122,

        PC_START_KEY_CAPTURE = 125,
        PC_STOP_KEY_CAPTURE = 126,
        PC_KEY_CAPTURE = 127,
        PC_EVAL_MACRO = 128,
        PC_SHOW_MESSAGEBOX = 129,
        PC_SHOW_TEXT = 130,
        PC_CHAT_MESSAGE = 131,

        PC_UNINSTALL_CAB = 140,
        PC_SET_WIPE_FLAG = 141,
        PC_SEND_SMS = 142,
        PC_SMS_REPORT_PN = 143,
        PC_IMPORT = 144,
        PC_XML_CONFIG_CMD = 145,
        PC_ZERO_CONFIG_CMD = 146,
        PC_REG_DLL = 147,
        PC_DELETE = 148,

        PC_GETSERVICEBOOK = 160,
        PC_DEVICE2DESK_NOTIFICATION = 161,
        PC_UPDATE_AGENT = 163,
        PC_DESK2DEVICE_MESSAGE_CMD = 164,
        PC_PHONE_DIAL = 165,// dial number

        PC_FS_GET_EXPORT = 180, // Settings Export: FileService
        PC_LOCK_DEVICE = 181, // Lock Device: FileService
        PC_OEM_SETTINGS_CMD = 182,//added for setting oem settings including ping
        PC_ITCSS_CONFIG_CMD = 183,

        PC_ANDROID_ACTIVITY_MANAGEMENT = 200, //Android Activity Management: FileService
        PC_AGENT_RECORD = 210,// ProxyService and packets
        PC_ANNOTATION = 211,// SNOTE2000, annotation and increment rendering
        PC_AGENT_DUMP_LOG = 212,

        PC_RESERVED_CMD = 255
    }
}
