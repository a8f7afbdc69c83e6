/*
 * Contract for a message handler with a lifecycle and a settable handler of its own type.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.Protocols.Utilities.PACommon
{
    public interface IHandler
    {
        Task ProcessMessage(string json);
        void Init();
        void Start();
        void Close();
        void SetMsgHandler(IHandler handler);
    }
}
