using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    /// <summary>
    /// Provide wrapper interface to native code and handles communications between lwm2m library and IOTC
    /// </summary>
    public class LwWrapper
    {
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private LwHandler handler = null;
        private IntPtr context = IntPtr.Zero;
        /// <summary>
        /// These delegate fields keep the callbacks given to native code reachable, so the garbage
        /// collector cannot collect them while the engine can still call them.
        /// </summary>
        private NativeMethods.SendDataCallback sendInstance = null;
        private NativeMethods.MonitorCallback deviceChangeInstance = null;
        private NativeMethods.ResultCallback commandResultInstance = null;


        /// <summary>
        /// Constructor for the LWM2M stack
        /// </summary>
        /// <param name="handler"></param>
        public LwWrapper(LwHandler handler)
        {
            this.handler = handler;
        }

		//-------------------------------------------------------------------
		// function definitions
		///-------------------------------------------------------------------

        /// <summary>
        /// Close the connection to the native LWM2M engine and clean up any state
        /// </summary>
        public void Close()
        {
            // Context is non-zero only after a successful Init. Calling Close again skips wrClose
            // because context is reset to zero at the end.
            if (context != IntPtr.Zero)
            {
                NativeMethods.wrClose(context);
            }
            // The delegates are released only after wrClose, so the engine is closed before its
            // callbacks can be collected.
            sendInstance = null;
            deviceChangeInstance = null;
            commandResultInstance = null;
            handler = null;
            context = IntPtr.Zero;
        }

        /// <summary>
        /// Provide device registration interface
        /// Function is called from native library to indicate device registration status change
        /// </summary>
        /// <param name="result">RegistrationT device registration data</param>
        /// <param name="deviceId">The device ID</param>
        /// <param name="availableTraitsList">List of traits for device</param>
        /// <param name="availableTraitsListLength">Number of traits for the device</param>
        public void DeviceMonitor(ref RegistrationT result, string deviceId, IntPtr availableTraitsList, int availableTraitsListLength)
        {
            int internalId = result.InternalID;
            int operation = result.Operation;
            // Session is pointer-sized. The uint-to-int cast wraps, so 0xFFFFFFFF becomes -1 here,
            // and ProcessData turns it back into 0xFFFFFFFF.
            int session = (int)result.Session.ToUInt32();
            int lifetime = result.Lifetime;
            TupleList<int, int> traits = new TupleList<int,int>();

            // The trait list is a flat run of ints read as pairs, and the length counts ints
            // rather than pairs. A length of 4 gives two (a, b) traits, so the length is expected
            // to be even.
            if (availableTraitsListLength > 0)
            {
                int[] buffer = new int[availableTraitsListLength];
                Marshal.Copy(availableTraitsList, buffer, 0, availableTraitsListLength);
                // The native side must allocate this block with a CoTaskMem-compatible allocator,
                // because it is freed here with FreeCoTaskMem.
                Marshal.FreeCoTaskMem(availableTraitsList); // need to free the memory after we made a local copy of it
                for(int idx=0;idx<availableTraitsListLength;idx+=2)
                {
                    traits.Add(buffer[idx], buffer[idx + 1]);
                }
            }

            switch (operation)
            {
                case 65: // registration
                    Log.Info(String.Format("New connection received from device:{0} , internal ID:{1}", deviceId, internalId));
                    // Only a new registration passes session and traits. An update passes only the
                    // lifetime.
                    handler.HandleRegister(internalId, deviceId, session, lifetime, traits);
                    break;
                case 68: // registration update
                    Log.Info(String.Format("Device connection updated, device:{0} , internal ID:{1} ", deviceId, internalId));
                    handler.HandleRegisterationUpdate(internalId, lifetime);
                    break;
                case 66: // deregistration
                    Log.Info(String.Format("Device connection removed, device:{0} , internal ID:{1} ", deviceId, internalId));
                    handler.HandleUnRegister(internalId);
                    break;

                // Unknown operation codes are logged and the handler is not called.
                default:
                    Log.Error(String.Format("DeviceMonitor: Unknown status {0} on register/update/unregister by device {1}", operation, deviceId));
                    break;
            }
        }

        /// <summary>
        /// Initialize LWM2M stack
        /// Setup callback to observe changes in device registration
        /// </summary>
        public void Init()
        {
            // need to be sure that the func from lib doesn't get collected on GC
            // otherwise it will crash
            sendInstance = new NativeMethods.SendDataCallback(SendData);
            deviceChangeInstance = new NativeMethods.MonitorCallback(DeviceMonitor);
            // Init creates this delegate but does not pass it to wrInit. SendCommand passes it
            // with every command, so Init must run before SendCommand or ProcessData.
            commandResultInstance = new NativeMethods.ResultCallback(ProcessCommandResult);

            try
            {
                IntPtr newContext = NativeMethods.wrInit(sendInstance, deviceChangeInstance);
                // only assign to context if not null
                // so we know whether wrInit succeeded
                if (newContext != IntPtr.Zero)
                {
                    context = newContext;
                }
                else
                {
                    // this will display the context allocation failure message to the engine log
                    Log.Error("LWM2M Wrapper Init failed");
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged but not rethrown. Context stays zero, and the service
                // keeps running without an engine.
                Log.Error("LWM2M Init failed, error " + ex.Message);
            }
        }


        /// <summary>
        /// Provide command result interface
        /// Function is called from native library in response to the receipt of a device command result
        /// </summary>
        /// <param name="deviceId">The ID of the device who returned this command</param>
        /// <param name="command">The OperationT command structure</param>
        /// <param name="data">The data payload</param>
        /// <param name="dataLength">The length of the data payload</param>
        /// <param name="ignore"></param>
        public void ProcessCommandResult(int deviceId, ref OperationT command, IntPtr data, int dataLength, string ignore)
        {
            // Any status that comes with an observe-stop, even an error code, is rewritten to 0.
            // It therefore takes the content branch, and the change is visible to the native
            // caller through ref.
            if (command.Operation == 128)
            {
                // observe stopped: handled like a content response
                command.Status = 0;
            }

            // CalculateKey works from the object ID and the operation, not the instance. The key
            // is only passed with error reports.
            Int64 callbackID = ResourceDefTable.CalculateKey(deviceId, command.ObjectId, command.Operation);

            // let the handler handle it
            switch (command.Status)
            {
                // Status values are CoAP codes encoded as class*32+detail, so 2.05 is 69 and 4.04
                // is 132.
                case 65: // 2.01 Created: LWM2M User side ACK for new observer
                case 66: // 2.02 Deleted: Success of Delete operation
                case 68: // 2.04 Changed: Success of Write and Execute operations
                    // These success codes carry no payload, so the handler gets a null resource
                    // list.
                    handler.HandleCommandResponse(deviceId, command, (List<Resource>)null);
                    break;

                case 0:  // observe stopped
                case 69: // 2.05 Content: command done and content attached in data
                {
                    switch (command.Operation)
                    {
                        // COMMANDS that do not have any return values 
                        case 512:
                            handler.HandleCommandResponse(deviceId, command, (List<Resource>)null);
                            break;

                        // COMMANDS that have return values
                        case 1024: // new DISCOVER result

                            // A DISCOVER payload is handed on as a UTF-8 string, not deserialized.
                            if (dataLength == 0)
                            {
                                handler.HandleCommandError(deviceId, callbackID, MessageStatus.InternalServerError, "DISCOVER response. No data received");
                            }
                            else
                            {
                                byte[] buffer = new byte[dataLength];
                                Marshal.Copy(data, buffer, 0, dataLength);
                                string decodedData = System.Text.Encoding.UTF8.GetString(buffer, 0, dataLength);
                                handler.HandleCommandResponse(deviceId, command, decodedData);
                            }

                            break;

                        case 4:   // command READ response 
                        case 128: // observe stopped
                            // The serializer is chosen by the content format reported in the
                            // response.
                            var serializer = LwHandler.GetSerializer((DataFormat)command.DataFormat);
                            if (dataLength == 0)
                            {
                                handler.HandleCommandError(deviceId, callbackID, MessageStatus.InternalServerError, "READ response. No data received");
                            }
                            else
                            {
                                byte[] buffer = new byte[dataLength];
                                Marshal.Copy(data, buffer, 0, dataLength);

                                // A single resource needs both an instance ID and a resource ID,
                                // and the definition table must not mark the resource as
                                // multi-value. A resource missing from the table counts as single.
                                if (command.InstanceId != -1 && command.ResourceId != -1 && !(ResourceDefTable.Instance.IsMultiValue(command.ObjectId, command.ResourceId)))
                                {

                                    // case where command result is a single resource
                                    var deserializedResult = serializer.Deserialize(buffer, 0, buffer.Length, command.ObjectId, command.ResourceId);
                                    if (deserializedResult != null)
                                    {
                                        handler.HandleCommandResponse(deviceId, command, deserializedResult);
                                    }
                                    else
                                    {
                                        handler.HandleCommandError(deviceId, callbackID, MessageStatus.InternalServerError, "READ response. Failed to decode received data");
                                    }

                                }
                                else if ((command.InstanceId == -1) && (command.DataFormat == 1542)) // TLV
                                {
                                    // A TLV reply without an instance ID is dropped here. The
                                    // handler gets neither a response nor an error.
                                    Log.Debug(string.Format("LWWrapper received message that it multi instance {0}/{1} on operation {2}", command.ObjectId, command.ResourceId, command.Operation));
                                    return;

                                }
                                else
                                {
                                    // case where command result is a multiple resource
                                    List<Resource> deserializedResult = new List<Resource>();
                                    // Here the last argument is the instance ID, whereas the
                                    // single-resource branch passes the resource ID.
                                    deserializedResult = serializer.Deserialize(buffer, 0, dataLength, command.ObjectId, command.InstanceId);
                                    // An empty list is reported as a decode failure, just like
                                    // null.
                                    if (deserializedResult != null && deserializedResult.Count > 0)
                                    {
                                        handler.HandleCommandResponse(deviceId, command, deserializedResult);
                                    }
                                    else
                                    {
                                        handler.HandleCommandError(deviceId, callbackID, MessageStatus.InternalServerError, "READ response. Failed to decode received data");
                                    }
                                }

                            }
                            break;

                        default:
                            // A success status on an operation not listed above is reported to the
                            // handler as an error.
                            handler.HandleCommandError(deviceId, callbackID, MessageStatus.InternalServerError, string.Format("Unregognized operation {0} response", command.Operation));
                            break;
                    }
                }
                    break;
                // Operation 128 was rewritten to status 0 earlier, so an observe-stop never
                // reaches these error cases.
                case 128: // 4.00 Bad Request
                case 129: // 4.01 Unauthorized
                case 132: // 4.04 Not Found
                case 133: // 4.05 Method Not Allowed
                case 134: // 4.06 Not Acceptable
                case 137: // 4.09 Conflict
                case 160: // 5.00 Internal Server Error
                case 161: // 5.01 Not Implemented
                case 163: // 5.03 Service Unavailable

                    // The code is printed in hex: status 132 appears as "84", which reads as 4.04.
                    string errorMessage = string.Format("Command failed, error code {0:X}", command.Status);
                    if (dataLength > 0)
                    {
                        byte[] buffer = new byte[dataLength];
                        Marshal.Copy(data, buffer, 0, dataLength);
                        // A payload from the device replaces the generic message entirely.
                        errorMessage = System.Text.Encoding.UTF8.GetString(buffer);
                    }
                    handler.HandleCommandError(deviceId, callbackID, LwConstants.GetErrorStatus(command.Status), errorMessage);
                    break;

                // For these statuses the handler is never called, so the command gets no response
                // from this method.
                default:
                    // ignore
					Log.Debug(string.Format("LWM2M wrapper: unrecognized command {0} for LWM2M device {1}", command.ToString(), deviceId));
                    break;
            }
        }

        /// <summary>
        /// Provides serialization of calls to C++ code to avoid threading consistency issues
        /// </summary>
        /// <param name="session">the session that the data was received on</param>
        /// <param name="buffer">the buffer of data received</param>
        /// <param name="buffLen">the length of the data received</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ProcessData(int session, byte[] buffer, int buffLen)
        {
            // Synchronized locks on this instance, so ProcessData and SendCommand never run at the
            // same time on one wrapper. Casting the session back to uint restores the value that
            // DeviceMonitor wrapped.
            UIntPtr sessionPtr = new UIntPtr((uint)session);
            NativeMethods.wrProcessData(context, buffer, buffLen, sessionPtr);
        }

        /// <summary>
        /// Provides serialization of calls to C++ code to avoid threading consistency issues
        /// </summary>
        /// <param name="deviceId">The ID of the device to send this command to</param>
        /// <param name="operation">OperationT command structure</param>
        /// <param name="data">The data payload</param>
        /// <param name="dataLen">The length of the data</param>
        /// <returns>CCoreErrorCode indicating success or failure</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int SendCommand(int deviceId, ref OperationT operation, byte[] data, int dataLen)
        {
			return NativeMethods.wrSendCommand(context, deviceId, ref operation, data, dataLen, commandResultInstance, null);
        }


        /// <summary>
        /// This function is called from native stack when it needs to send data to the remote client (e.g. gateway)
        /// </summary>
        /// <param name="session">The session to send data on</param>
        /// <param name="buffer">Data to be sent</param>
        /// <param name="length">Length of Data</param>
        /// <returns>CCoreErrorCode indicating success or failure</returns>
        public int SendData(UIntPtr session, IntPtr buffer, int length)
        {
            // The native buffer is copied into a managed array before the handler sees it. The
            // session goes through the same uint-to-int cast as in DeviceMonitor.
            byte[] message = new byte[length];
            Marshal.Copy(buffer, message, 0, length);
            int sessionIndex = (int)session.ToUInt32();
            return handler.Send(message, sessionIndex);
        }
    }
}
