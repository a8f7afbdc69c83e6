/*
 * Writes Verbose trace lines marking entry to and exit from the calling method, taken from the
 * stack, optionally prefixed with the state's device id and request id.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Common;
using Dratavo.ERG.Server.Server;
using System;
using System.Diagnostics;
using System.Linq;
using TraceLevel = Dratavo.Diagnostics.TraceLevel;

namespace Dratavo.ERG.Server.Utils
{
    public class LogHelper
    {
        public static void LogVerboseInfo(bool enter, IProgramTrace logger, StateObject state = null)
        {
            try
            {
                // A null logger skips the stack walk entirely.
                if (logger != null)
                {
                    StackTrace st = new StackTrace();
                    StackFrame[] frames = st.GetFrames();
                    // Frame 0 is LogVerboseInfo itself and frame 1 its caller; e.g. a call from
                    // RequestProcessor.PrepareRequest with enter true logs "Entering Function
                    // Dratavo.ERG.Server.Server.RequestProcessor PrepareRequest".
                    if (frames.Count() > 1)
                    {
                        string result = string.Empty;
                        if(enter)
                        { result = "Entering Function " + frames[1].GetMethod().ReflectedType.FullName + " " + frames[1].GetMethod().Name; }
                        else
                        { result = "Exiting Function " + frames[1].GetMethod().ReflectedType.FullName + " " + frames[1].GetMethod().Name; }

                        if (state != null)
                            result = "Device Id: " + state.DeviceID + " : RequestId: " + state.RequestID + " : " + result;

                        logger.Write(TraceLevel.Verbose, "", result);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Write(TraceLevel.Error, "", ex.GetMessageForException());
            }
        }
    }
}
