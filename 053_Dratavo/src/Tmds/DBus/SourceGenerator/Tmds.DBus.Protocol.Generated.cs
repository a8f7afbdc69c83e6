using System.Threading.Tasks;
using Tmds.DBus.Protocol;
namespace Tmds.DBus.SourceGenerator
{
    internal partial class OrgFreedesktopSystemd1ManagerProxy
    {
        /// <summary>
        /// Gets the value of Manager.DefaultLimitNICESoft.
        /// </summary>
        public Task<ulong> GetDefaultLimitNICESoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(CreateGetDefaultLimitNICESoftMessage(), ReaderExtensions.ReadMessage_v_t);

        /// <summary>
        /// Gets the value of Manager.DefaultLimitRTPRIO.
        /// </summary>
        public Task<ulong> GetDefaultLimitRTPRIOPropertyAsync()
            => _connection.CallMethodAsync<ulong>(CreateGetDefaultLimitRTPRIOMessage(), ReaderExtensions.ReadMessage_v_t);

        /// <summary>
        /// Gets the value of Manager.DefaultLimitRTPRIOSoft.
        /// </summary>
        public Task<ulong> GetDefaultLimitRTPRIOSoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(CreateGetDefaultLimitRTPRIOSoftMessage(), ReaderExtensions.ReadMessage_v_t);

        /// <summary>
        /// Gets the value of Manager.DefaultLimitRTTIME.
        /// </summary>
        public Task<ulong> GetDefaultLimitRTTIMEPropertyAsync()
            => _connection.CallMethodAsync<ulong>(CreateGetDefaultLimitRTTIMEMessage(), ReaderExtensions.ReadMessage_v_t);

        /// <summary>
        /// Gets the value of Manager.DefaultLimitRTTIMESoft.
        /// </summary>
        public Task<ulong> GetDefaultLimitRTTIMESoftPropertyAsync()
            => _connection.CallMethodAsync<ulong>(CreateGetDefaultLimitRTTIMESoftMessage(), ReaderExtensions.ReadMessage_v_t);

        /// <summary>
        /// Gets the value of Manager.DefaultTasksMax.
        /// </summary>
        public Task<ulong> GetDefaultTasksMaxPropertyAsync()
            => _connection.CallMethodAsync<ulong>(CreateGetDefaultTasksMaxMessage(), ReaderExtensions.ReadMessage_v_t);

        /// <summary>
        /// Gets the value of Manager.TimerSlackNSec.
        /// </summary>
        public Task<ulong> GetTimerSlackNSecPropertyAsync()
            => _connection.CallMethodAsync<ulong>(CreateGetTimerSlackNSecMessage(), ReaderExtensions.ReadMessage_v_t);

        /// <summary>
        /// Gets the value of Manager.DefaultOOMPolicy.
        /// </summary>
        public Task<string> GetDefaultOOMPolicyPropertyAsync()
            => _connection.CallMethodAsync<string>(CreateGetDefaultOOMPolicyMessage(), ReaderExtensions.ReadMessage_v_s);

        /// <summary>
        /// Gets the value of Manager.CtrlAltDelBurstAction.
        /// </summary>
        public Task<string> GetCtrlAltDelBurstActionPropertyAsync()
            => _connection.CallMethodAsync<string>(CreateGetCtrlAltDelBurstActionMessage(), ReaderExtensions.ReadMessage_v_s);

        /// <summary>
        /// Gets all properties of the Manager interface.
        /// </summary>
        public Task<OrgFreedesktopSystemd1ManagerProperties> GetAllPropertiesAsync()
        {
            // The reply body of Properties.GetAll is a dictionary of property names to variants;
            // ReadProperties turns it into one OrgFreedesktopSystemd1ManagerProperties in a single
            // round trip, where the getters above cost one call per property.
            return _connection.CallMethodAsync<OrgFreedesktopSystemd1ManagerProperties>(CreateGetAllMessage(), (Message message, object? _) => { var reader = message.GetBodyReader(); return ReadProperties(ref reader, null); });

            // A local function, so the message is built only when GetAllPropertiesAsync runs and
            // is private to it.
            MessageBuffer CreateGetAllMessage()
            {
                var writer = _connection.GetMessageWriter();
                // GetAll belongs to the standard Properties interface, not the Manager interface,
                // so the member name is passed as an argument and not in the header; "s" declares
                // that single string argument and must match what is written next.
                writer.WriteMethodCallHeader(_destination, _path, "org.freedesktop.DBus.Properties", "GetAll", "s", MessageFlags.None);
                // Interface names the Manager interface whose properties are wanted; without it
                // the call has no target set.
                writer.WriteString(Interface);
                var message = writer.CreateMessage();
                // The writer is released once the message is built; the returned MessageBuffer is
                // what the connection sends and takes over.
                writer.Dispose();
                return message;
            }
        }
    }
}
