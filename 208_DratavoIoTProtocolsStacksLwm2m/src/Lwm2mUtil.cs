/*
 * Declares the shared vocabulary of an LwM2M stack: enums for data types, attribute flags, content
 * formats, operations, status codes and TLV type bits, the handler and connection contracts, and
 * P/Invoke bindings to a native liblwm2m library. Managed code calls wrInit with send and monitor
 * callbacks and keeps the returned context. It then passes that context to wrProcessData,
 * wrSendCommand, wrFlush and wrClose. OperationT and RegistrationT cross that native boundary by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{ 
    public enum DataType {
        Unknown = 0,
        IntData,
        FloatData,
        StringData,
        BoolData,
        ByteArrayData,
        TimeData,
        ObjLink
    }

    /// <summary>
    /// Each flag is its own bit, so flags can be ORed together; all five give 0x1F, which fits in a
    /// byte field such as AttributeStruct.ToSet.
    /// </summary>
    public enum AttributeFlag
    {
        LWM2M_ATTR_FLAG_MIN_PERIOD = 0x01,
        LWM2M_ATTR_FLAG_MAX_PERIOD = 0x02,
        LWM2M_ATTR_FLAG_GREATER_THAN = 0x04,
        LWM2M_ATTR_FLAG_LESS_THAN = 0x08,
        LWM2M_ATTR_FLAG_STEP = 0x10,
    }

    /// <summary>
    /// Values are wire content-format numbers, not a 0-based sequence; only plain text is 0.
    /// </summary>
    public enum DataFormat
    {
        LWM2M_CONTENT_TEXT = 0,
        LWM2M_CONTENT_LINK = 40,            // core links
        LWM2M_CONTENT_OPAQUE = 42,
        LWM2M_CONTENT_TLV = 1542,           // application/vnd.oma.lwm2m+tlv
        LWM2M_CONTENT_JSON = 1543           // application/vnd.oma.lwm2m+json
    }

    /// <summary>
    /// Each operation is a single bit, so a set of operations can be held in one int with bitwise
    /// OR.
    /// </summary>
    public enum MessageType
    {
        CREATE = 0x01,
        DELETE = 0x02,
        READ = 0x04,
        WRITE = 0x08,
        EXECUTE = 0x10,
        NOTIFY = 0x80,
        OBSERVE = 0x100,
        CANCELOBSERVE = 0x200,
        DISCOVER = 0x400,
        WRITEATTR = 0x800,
        CLEARATTR = 0x1000,
    }

    public enum MessageStatus
    {
        OK = 200,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404,
        MethodNotAllowed = 405,
        Conflict = 409,
        InternalServerError = 500,
        NotImplemented = 501,
    }

    [Flags]
    public enum TLVTypes
    {
        /// <summary>
        /// All four type values sit in the top two bits, so the mask is 0x00|0x40|0x80|0xC0 = 0xC0;
        /// for a header byte 0xC8, 0xC8 &amp; 0xC0 = 0xC0 gives Lwm2MTypeResource. Because
        /// Lwm2MTypeObjectInstance is 0, compare the masked value for equality rather than using
        /// HasFlag.
        /// </summary>
        TlvTypesMask = Lwm2MTypeObjectInstance | Lwm2MTypeMultipleResource | Lwm2MTypeResource | Lwm2MTypeResourceInstance,

        /// <summary> 00: Object Instance </summary>
        Lwm2MTypeObjectInstance = 0x0,

        /// <summary> 01: Resource Instance </summary>
        Lwm2MTypeResourceInstance = 0x40,

        /// <summary> 10: Multiple Resource </summary>
        Lwm2MTypeMultipleResource = 0x80,

        /// <summary> 11: Resource with value </summary>
        Lwm2MTypeResource = 0xc0
    }

    public interface ILWHandler
    {
        void Init(ILWHandler ilwHandler);
        void Start();
        void Close();
        void RemoveConection(int session);
        void ProcessMessage(int session, byte[] data, int len);
        void ProcessMessage(string json);
    }

    public interface IConnection
    {
        /// <summary>
        /// The default port 5683 is the standard CoAP UDP port.
        /// </summary>
        void Init(ILWHandler ilwHandler, int port = 5683);
        void Start();
        void Close();
        int Send(byte[] data, int len, int session);
        void RemoveConection(int session);
    }

    public static class NativeMethods
    {
        /// <summary>
        /// Delegates handed to native code must stay referenced from managed code for as long as
        /// the library may call them, or the garbage collector can reclaim them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int SendDataCallback(UIntPtr session, IntPtr buffer, int length);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void MonitorCallback(ref RegistrationT result, string deviceName, IntPtr availableTraitsList, int availableTraitsListLength);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void ResultCallback(int deviceId, ref OperationT command, IntPtr data, int dataLength, [MarshalAs(UnmanagedType.LPStr)] string dummy);

        /// <summary>
        /// Returns the native context pointer that every other import here takes as its first
        /// argument.
        /// </summary>
        [DllImport("liblwm2m.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr wrInit([MarshalAs(UnmanagedType.FunctionPtr)]SendDataCallback sendDataCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)]MonitorCallback clientChangeCallback);

        [DllImport("liblwm2m.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int wrClose(
              [MarshalAs(UnmanagedType.SysUInt)] IntPtr context);

        [DllImport("liblwm2m.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int wrFlush(
            [MarshalAs(UnmanagedType.SysUInt)] IntPtr context);

        /// <summary>
        /// The session is passed as UIntPtr, the same pointer-sized type used by SendDataCallback
        /// and RegistrationT, so a session value received there can be handed back unchanged.
        /// </summary>
        [DllImport("liblwm2m.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int wrProcessData([MarshalAs(UnmanagedType.SysUInt)] IntPtr context,
            byte[] buffer, int len, UIntPtr session);

        [DllImport("liblwm2m.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int wrSendCommand(
            [MarshalAs(UnmanagedType.SysUInt)] IntPtr context,
            int id, ref OperationT command,
            byte[] data, int dataLen, 
            [MarshalAs(UnmanagedType.FunctionPtr)]ResultCallback commandHandlerCallback,
            [MarshalAs(UnmanagedType.LPStr)] string  dummy);
    }

    /// <summary>
    /// Field order and int types must match the native struct, because C# structs default to
    /// sequential layout and this one is passed by reference.
    /// </summary>
    public struct OperationT
    {
        public int Operation;
        public int Status;
        public int ObjectId;
        public int InstanceId;
        public int ResourceId;
        public int DataFormat;
    }

    public struct RegistrationT
    {
        public int InternalID;
        public int Operation;
        public int Lifetime;
        /// <summary>
        /// UIntPtr makes this field 4 or 8 bytes depending on process bitness, which changes the
        /// struct's size and padding.
        /// </summary>
        public UIntPtr Session;

    }

    public struct AttributeStruct
    {
        public byte ToSet;
        public byte ToClear;
        public UInt32 MinPeriod;
        public UInt32 MaxPeriod;
        public double GreaterThan;
        public double LessThan;
        public double Step;
    }

    public interface IDataSerializer
    {
        //serialize resource list to binary based on the associated object type
        byte[] Serialize(List<Resource> resources, out int bytesUsed, int instance = -1);
        //de-serialize binary based on the associated object type to resource list
        List<Resource> Deserialize(byte[] buffer, int offset, int bufferLen, int objId, int instance);
    }
}
