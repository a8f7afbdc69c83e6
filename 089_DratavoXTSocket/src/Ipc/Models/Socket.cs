using Dratavo.XTSocket.Transform.Models;
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Ipc.Models
{
    /// <summary>
    /// Represents a socket configuration and its exposed API schema.
    /// </summary>
    public class Socket
    {
        /// <summary>
        /// Gets the name of the application that owns this socket.
        /// </summary>
        public string AppName { get; internal set; } = string.Empty;

        /// <summary>
        /// Gets the version string of the application that owns this socket.
        /// </summary>
        public string AppVersion { get; internal set; } = string.Empty;

        /// <summary>
        /// Gets the host address this socket is bound to.
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// Gets the signature of this socket.
        /// </summary>
        public string Sig { get; internal set; } = string.Empty;

        /// <summary>
        /// Gets the transport type of this socket.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Gets the unique program identifier for this socket.
        /// </summary>
        public string ProgramId { get; }

        /// <summary>
        /// Only reachable as JSON through GetSchema. It starts empty, so GetSchema returns "[]"
        /// until SetSchema is called.
        /// </summary>
        private List<Schema> Schema { get; set; } = new List<Schema>();

        /// <summary>
        /// Initializes a new instance of <see cref="Socket"/> from a <see cref="SocketConfig"/>.
        /// </summary>
        /// <param name="config">The socket configuration to populate this instance from.</param>
        internal Socket(SocketConfig config)
        {
            // Host, Type and ProgramId are fixed here; AppName, AppVersion and Sig stay empty
            // until set internally.
            Host = config.host;
            Type = config.type;
            ProgramId = config.progId;
        }

        /// <summary>
        /// Assigns the exposed API schema for this socket.
        /// </summary>
        /// <param name="schema">The list of <see cref="Schema"/> objects describing the exposed API.</param>
        internal void SetSchema(List<Schema> schema)
        {
            // Keeps the caller's list itself, so later changes to it show up in GetSchema; null
            // makes GetSchema return "null".
            Schema = schema;
        }

        /// <summary>
        /// Returns the exposed API schema as a JSON string.
        /// </summary>
        /// <returns>A JSON representation of the schema list.</returns>
        public string GetSchema()
        {
            return JsonConvert.SerializeObject(Schema);
        }
    }
}
