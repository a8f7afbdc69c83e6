using System;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Encapsulates a handler for all debug messages which are processed according to
    /// the debug flags.
    /// </summary>
    public interface IDebugHandler
    {
        /// <summary>
        /// Specifies the debug level. It is a combination of processing flags.
        /// </summary>
        int DebugLevel { get; set; }

        /// <summary>
        /// Determines whether debug handler is active. If debug handler isn't active
        /// it doesn't log anything, but also accepts debug messages by processing
        /// and responding to debug request. For example by default debug handler 
        /// isn't active, but DRATAVO connect when connects to the device, sends
        /// debug request to the device to switch the device in debug mode.       
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Specifies the time to pend any further debug debug messages after
        /// the specified <see cref="F:Dratavo.Comm.Protocol.CommDebugMsg.DebugFlagsDebug"/> was processed.
        /// The default value is 20 seconds.
        /// </summary>
        TimeSpan PendingTimeout { get; set; }

        /// <summary>
        /// Processes the incoming debug message        
        /// </summary>
        /// <returns>False if message has to be ignored</returns>
        bool ProcessDebugMessage(CommDebugMsg debug);

        /// <summary>
        /// Sends a new debug generic message with specified debug flags
        /// </summary>
        void SendDebugMessage(Message message, CommDebugMsg.DebugFlags flags, IConnection connection);

        /// <summary>
        /// Sends a new debug serial message with specified debug flags
        /// </summary>
        void SendDebugMessage(PocketMessage message, CommDebugMsg.DebugFlags flags, IConnection connection);

        /// <summary>
        /// Clears any state kept in the handler
        /// </summary>    
        void Clear();
    }
}
