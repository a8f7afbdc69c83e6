/*
 * Plain settable holder for four strings that describe how to read a response; it has no logic of
 * its own.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    public class ResponseInterpreter
    {
        public string Error { get; set; }

        public string StateToken { get; set; }

        public string StateTokenSuccessValue { get; set; }

        public string Success { get; set; }

        public ResponseInterpreter()
        {
        }
    }
}
