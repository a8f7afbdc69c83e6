/*
 * Declares the wire-level constants of the remote control protocol: byte-sized signatures, result
 * codes and command codes, bit-flag sets for message headers, session features and status reports,
 * and codes for annotation, recording, admin and server actions. It also holds an OS type
 * numbering with range markers and a sequentially laid out rectangle for interop. Enums based on
 * Byte or byte must keep every value within 0–255. Most flag enums give each member its own bit,
 * so values combine with OR and are tested with HasFlag, while plain enums are single codes
 * compared for equality.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    /// The underlying type is Byte, so each signature fits in one byte; the three values run
    /// consecutively from 0xd5 to 0xd7.
    /// </summary>
    public enum Signature : Byte
    {
        SignatureCommMessage = 0xd5,
        SignatureRemoteControlMessage = 0xd6,
        SignatureValraNixMessage = 0xd7
    }

    /// <summary>
    /// Result codes fit in one byte; PcrOk is 0, and the others are sparse values that must be
    /// matched exactly.
    /// </summary>
    public enum PcrCode : Byte
    {
        PcrOk = 0,
        PcrVerError = 3,
        PcrLogOnRejected = 6,
        PcrAlreadyConnected = 10,
        PcrUserLoggedOut = 13
    }

    /// <summary>
    /// IsRequest 0x04 and IsResponse 0x08 are separate bits, as are Compressed 0x01 and
    /// Gzipcompressed 0x40, so each must be set and tested on its own; a compressed request, for
    /// example, carries 0x0005.
    /// </summary>
    [Flags]
    public enum PcmfFlags
    {
        PcmfCompressed = 0x0001,
        PcmfEncrypted = 0x0002,
        PcmfIsRequest = 0x0004,
        PcmfIsResponse = 0x0008,
        PcmfHasErrorcode = 0x0010,
        PcmfHasReqid = 0x0020,
        PcmfGzipcompressed = 0x0040,
        PcmfMoreData = 0x0080
    }

    /// <summary>
    /// Low-byte bits 0x01 to 0x40 and high bits from 0x01000000 upward never overlap, so for
    /// example RcfForceRC|RcfAckRequired is 0x08000002.
    /// </summary>
    [Flags]
    public enum RcfFlags
    {
        RcfSoftReset = 0x01,
        RcfForceRC = 0x02,
        RcfDeviceProjection = 0x08,
        RcfPCCommands = 0x10,
        RcfScreenInfo = 0x20,
        RcfModelInfo = 0x40,
        RcfReversedImage = 0x01000000,
        RcfCompressedJfif = 0x02000000,	// Used in row buffer transfer
        RcfAckRequired = 0x08000000
    }

    [Flags]
    public enum PkkFlags
    {
        PkkScreenInfo = 0x0001,		// Return device screen size, depth, and rotation
        PkkModelInfo = 0x0002,		// Return device model, brand, OS version 
        PkkSysInfo = 0x0004,			// Return some system power and activesync info
        PkkLogOnRequired = 0x0040,	// Device deskmod should troll for logon credentials before proceeding
        PkkAvoidSuspend = 0x0080,	// Device deskmod should avoid suspend when possible during operation
        PkkWebRC = 0x0200
    }

    public enum AnnotationMessageType
    {
        None = 0,
        StartAnnotations = 1,
        StopAnnotations = 2,
        ResetAnnotations = 3,
        ToggleAnnotations = 4,
        ClearAnnotations = 5,
        SetPenMode = 10,
        SetEraserMode = 11,
        AnnotationsLaser = 12
    }

    [Flags]
    public enum AgentRecordingMessageTypes
    {
        StartRecording = 1,
        PauseRecording = 2,
        ResumeRecoridng = 3,
        StopRecording = 4,
        GetRecording = 5,
    }

    /// <summary>
    /// The numeric order does not follow a lifecycle: Running is 4, while StopRequested is 5 and
    /// ResumeRequested is 6, so compare states by equality rather than by magnitude.
    /// </summary>
    public enum AgentRecordingState
    {
        NotRunning = 0,
        StartRequested = 1,
        PauseRequested = 2,
        Paused = 3,
        Running = 4,
        StopRequested = 5, 
        ResumeRequested = 6,
    }

    /// <summary>
    /// Each member is a power of two from 1 to 16, so a request can combine them;
    /// RequestDumpLogs|MCDebugReport is 5.
    /// </summary>
    [Flags]
    public enum DumpLogMessageTypes
    {
        RequestDumpLogs = 1,
        MCDebugReportByList = 2,
        MCDebugReport = 4,
        AgentDebugFile = 8,
        MCDebugReportQuery = 16,
    }

    /// <summary>
    /// Both annotation mode enums reserve 0 for None and use 0x1 and 0x2 for their two modes, so
    /// the combined value 3 sets both.
    /// </summary>
    [Flags]
    public enum AnnotationOperatingModes
    {
        None = 0,
        Annotation = 0x00000001,
        Whiteboard = 0x00000002
    }

    [Flags]
    public enum AnnotationDrawingModes
    {
        None = 0,
        AdminOnly = 0x00000001,
        All = 0x00000002
    }

    /// <summary>
    /// Command codes fit in one byte and fall into numeric blocks by name prefix: the PCReg entries
    /// use 0x50–0x56, the PCDos entries use 0x5A–0x6D, and the JSON commands use 0xDC–0xDE.
    /// PCReservedCmd takes the highest byte value, 0xFF.
    /// </summary>
    public enum PkkCmd : Byte
    {
        PCStop = 0x00,
        PCInit = 0x01,
        PCLogOn = 0x02,
        PCSendAccess = 0x03,
        PCPing = 0x04,
        PCPong = 0x05,
        PCSendBlob = 0x06,
        PCIsCmdSupported = 0x07,	// New RC3 command for checking version support
        PCProtoCheck = 0x08,			// New RC3 command for determining src (cli/tunnel) and server v/r  
        PCTHAck = 0x09,
        PCRcpause = 0x0A,
        PCRcresume = 0x0B,
        PCAdmin = 0x0C,				// RC3 implementation of admin modification
        PCSetPermission = 0x0D,		// no op
        PCGetsysinfo = 0x14,
        PCGetDeviceVer = 0x15,	//  C&C configuration data version
        PCQueryDevice = 0x16,
        PCReset = 0x17,
        PCHardreset = 0x18,
        PCTurnoff = 0x19,
        PCGetDevId = 0x1A,		//  Get DeviceInfo C&C data
        PCSetDate = 0x1B,         //  Set device date/time
        PCSendkey = 0x28,
        PCShiftedSendkey = 0x29,	// rc3
        PCCtrledSendkey = 0x2A,	// rc3
        PCPostkey = 0x2B,			// rc3
        PCPostkeyEx = 0x2C,
        PCCtrledAltedSendkey = 0x2D, // rc3
        PCAppbutton = 0x2E,			// Send Application Box event
        PCMouseEvent = 0x2F,
        PCLaserpointerevent = 0x30,
        PCTouchEvent = 0x31,
        PCFullscreen = 0x3C,
        PCDeltascreen = 0x3D,
        PCRestart = 0x3E,
        PCGetservicelist = 0x41,
        PCStartservice = 0x42,
        PCStopservice = 0x43,
        PCGettsklist = 0x46,
        PCKilltsk = 0x47,
        PCLaunchtsk = 0x48,
        PCGettskstat = 0x49,
        PCGetthrandmodlists = 0x4A,
        PCGetthreadtimes = 0x4B,
        PCShellExecute = 0x4C,
        PCInvokeKBFuncCmd = 0x4D,	// Invoke Keyboard function shortcut
        PCSwitchApp = 0x4E,		// Switch application
        PCGetappicon = 0x4F,		// Get application icon
        PCRegGetFolders = 0x50,
        PCRegGetValues = 0x51,
        PCRegSet = 0x52,
        PCRegGetValue = 0x53,
        PCRegGetRegfile = 0x54,
        PCRegSetRegfile = 0x55,
        PCRegFind = 0x56,
        PCDosAttrib = 0x5A,
        PCDosCD = 0x5B,
        PCDosDir = 0x5C,
        PCDosSearch = 0x5D,
        PCDosHasChildDirs = 0x5E,
        PCDosDel = 0x5F,
        PCDosPK2PKCopy = 0x60,
        PCDosPK2PKMove = 0x61,
        PCDosMkdir = 0x62,
        PCDosRmdir = 0x63,
        PCDosRename = 0x64,
        PCDosSendFile = 0x65,
        PCDosGetFile = 0x66,
        PCDosSendFileData = 0x67,
        PCDosGetFileData = 0x68,			// Obsolete
        PCDosGetfileproperties = 0x69,
        PCDosSetfileproperties = 0x6A,
        PCDosEmptyFolder = 0x6B,
        PCDosSetfiletime = 0x6C,
        PCDosGetFreespace = 0x6D,
        PCIniWriteprofstring = 0x6E,
        PCReplacetxtCmd = 0x6F,
        PCCancelAsync = 0x70,
        PCSendClipText = 0x78,
        PCAutoSyncClip = 0x79,
        PCAsyncSendClipText = 0x7A,
        PCStartKeyCapture = 0x7D,		// Activate PCKeyCapture
        PCStopKeyCapture = 0x7E,		// Deactivate PCKeyCapture
        PCKeyCapture = 0x7F,			// Capture local OEM or key info (keyboard, barcode, magstripe, etc.)
        PCEvalMacro = 0x80,
        PCShowMessagebox = 0x81,
        PCShowText = 0x82,
        PCChatMessage = 0x83,
        PCUninstallCab = 0x8C,
        PCSetWipeFlag = 0x8D,
        PCSendSms = 0x8E,				// Request to send SMS message (from device server) 
        PCSmsReportPN = 0x8F,             // Report phone number and serial # to device server
        PCImport = 0x90,
        PCXmlConfigCmd = 0x91,			// RC 4.0 XML configuration information
        PCZeroConfigCmd = 0x92,			// RC 4.0 Zero configuration command prompt line request
        PCRegDll = 0x93,				// DLL registration command
        PCDelete = 0x94,				// Delete item recursively
        PCGetservicebook = 0xA0,
        PCDevice2DeskNotification = 0xA1,	// [Device->Desk Server] messages for policy change notification
        PCUpdateAgent = 0xA3,					// [Desk server->device] 
        PCDesk2DeviceMessageCmd = 0xA4,		// [Desk Server->Device] to send asynchronous messages to device
        PCPhoneDial = 0xA5,		// Phone number dial 
        PCFsGetExport = 0xB4,		// Used only for export filesystem data
        PCLockDevice = 0xB5,
        PCOemSettingsCmd = 0xB6,    // Used to retrieve OEM settings json
        PCItcssConfigCmd = 0xB7,    // Used to retrieve ITCSS data
        PCAndroidActivityManagement = 0xC8,
        PCAgentRecording = 0xD2, 
        PCAnnotation = 0xD3,
        PCAgentDumpLogs = 0xD4,
        PCTaskJson = 0xDC,
        PCDeviceCommandJson = 0xDD,
        PCCurtainJson = 0xDE,
        PCReservedCmd = 0xFF
    }

    [Flags]
    public enum CompressionCommandTypes
    {
        Compress = 0x0001,
        Decompress = 0x0002
    }

    /// <summary>
    /// Each platform family owns a numeric block bounded by its Min and Max members, and Min shares
    /// its value with the family's first named member; WinCEMin and WinCE, for example, are both
    /// 10000. Windows10 (30015) lies between WindowsMin 30000 and WindowsMax 39999, while
    /// UniversalWindows at 40000 lies outside that block. Because several names share one value,
    /// converting such a value to text may return either name.
    /// </summary>
    public enum OSType
    {
        Unknown            = 0,

        WinCEMin			= 10000,
        WinCE				= 10000,
        WinCENet			= 10001,
        WinCEPocketPC		= 10002,
        WinCESmartphone		= 10003,
        WinCEWindowsMobile	= 10004,
        WinCEMax			= 20000,

        WindowsMin			= 30000,
        Windows			= 30000,
        Windows95			= 30001,
        Windows98			= 30002,
        WindowsMe			= 30003,
        WindowsNT351		= 30004,
        WindowsNT4			= 30005,
        Windows2000		= 30006,
        WindowsXP			= 30007,
        WindowsServer2003	= 30008,
        WindowsVista		= 30009,
        Windows7			= 30010,
        WindowsServer2008	= 30011,
        Windows8			= 30012,
        WindowsServer2012	= 30013,
        Windows81			= 30014,
        Windows10			= 30015,
        WindowsServer2016	= 30016,
        WindowsMax			= 39999,

        UniversalWindows	= 40000,	// All UWP apps are running on Windows 10 platform
					
        IosMin				= 70000,	// iOS
        Ios				= 70000,
        IosMax				= 80000,

        AndroidMin			= 90000,	// Android
        Android			= 90000,
        AndroidMax			= 99999,

        /// <summary>
        /// Linux and Tizen have no named members apart from their bounds, 100000–109999 and
        /// 110000–119999.
        /// </summary>
        LinuxMin			= 100000,	// Linux
        LinuxMax			= 109999,

        TizenMin			= 110000,	// Tizen
        TizenMax			= 119999,

							/// <summary>
							/// OSMax is 120000, above every family bound.
							/// </summary>
							OSMax		= 120000,
    }

    [FlagsAttribute]
    public enum DeviceLogReportTypes
    {
        BasicAdbLog = 0x0001,
        FullAdbLog  = 0x0002,
        OSDebugLog  = 0x0010,
    }

    /// <summary>
    /// The three codec bits 0x10 to 0x40 and the rotation bit 0x80 are distinct, so CodecJpeg with
    /// CodecRotationNonWindows is 0x00C0.
    /// </summary>
    [FlagsAttribute]
    public enum ScreenDataFlags
    {
        CodecVideo = 0x0010,
        CodecMixed = 0x0020,
        CodecJpeg = 0x0040,
        CodecRotationNonWindows = 0x0080, // Specifies around exactly which axis will be the rotation. By default is rotated with Z-axis.
    }

    /// <summary>
    /// Byte codes are grouped in decades: 0–4 for role changes, 10–11 for requests, 20 for chat,
    /// 30–33 for session info, 50–53 for presenter control, 60–62 for change notices, 70–73 for
    /// connection events and 80 for the ticket id. Any value outside these has no name.
    /// </summary>
    public enum AdminCmd : byte
    {
        ChangeOrganizer = 0,
        ChangeController = 1,
        AddViewer = 2,
        RemoveViewer = 3,
        ChangePresenter = 4,
        ChangeControllerRequest = 10,
        ChangePresenterRequest = 11,
        Chat = 20,
        JoinSessionRequest = 30,
        Event = 31,
        MultiviewInfo = 32,
        ViewerList = 33,
        StartPresenter = 50,
        StopPresenter = 51,
        PausePresenter = 52,
        ResumePresenter = 53,
        OrganizerChanged = 60,
        ControllerChanged = 61,
        PresenterChanged = 62,
        DeviceDisconnected = 70,
        DeviceReconnected = 71,
        OrganizerDisconnected = 72,
        OrganizerReconnected = 73,
        HelpDeskSetTicketId = 80,
    }

    /// <summary>
    /// Each status is its own bit from 0x0001 to 0x0100, so several can be reported together;
    /// SasVideoEncodingServerOccupied with SasVideoMaxDurationReached is 0x0006.
    /// </summary>
    [FlagsAttribute]
    public enum SAStatus
    {
        SasVideoFolderCreationFailed = 0x0001,
        SasVideoEncodingServerOccupied = 0x0002,
        SasVideoMaxDurationReached = 0x0004,
        SasVideoAttachmentCreationFailed = 0x0008,
        SasDownloadLinkCreationFailed = 0x0010,
        SasVideoRecordingEmpty = 0x0020,
        SasVideoFolderPathTooLong = 0x0040,
        SasLogFileAttachmentCreationFailed = 0x0080,
        SasLogFileUnavailableOnAgent = 0x0100,
    }
    
    /// <summary>
    /// SacUndef, at -1, lies below every defined command code, which run from 1 to 15.
    /// </summary>
    public enum SACmd
    {
        SacVideoRecordingStart = 1,
        SacVideoRecordingStop = 2,
        SacVideoRecordingPause = 3,
        SacAttachmentTicketId = 4,
        SacVideoRecordingSetup = 5,
        SacVideoFileName = 6,
        SacServerStatus = 7,
        SacVideoRecording = 8,
        SacVideoRotation = 9,
        SacDeviceCaptureActivityCreated = 10,
        SacDeviceLogRequestCanceled = 11,
        SacVideoRecordingCancel = 12,
        SacDeviceLogsDownloadReady = 13,
        SacVideoRecordingDownloadReady = 14,
        SacDeviceLogRequestCompleted = 15,
        SacUndef = -1
    }

    /// <summary>
    /// Sequential layout with four I4 fields gives a 16-byte block ordered Left, Top, Right,
    /// Bottom, and reordering the fields changes that marshalled layout. Equality uses the default
    /// value-type comparison.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Class is ported as is, not using equals")]
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 Left;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 Top;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 Right;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 Bottom;
    }
}
