/*
 * Shared application state: plugins, schema, socket configuration and a data-validation flag, each
 * replaced only through its own setter.
 */
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Models;


namespace Dratavo.XTSocket.Transform.Controllers
{
    internal class XtsApplication
    {
        /// <summary>
        /// The setters store the given list itself, and SubscriptionController reads Plugins on
        /// each call, so it sees a replaced list immediately.
        /// </summary>
        public List<Plugin> Plugins { get; private set; } = new();
        public List<Models.Schema> Schema { get; private set; } = new();
        public SocketConfig? SocketInfo { get; private set; }
        public bool EnableDataValidation { get;  private set; }

        public void SetPlugins(List<Plugin> plugins)
        {
            Plugins = plugins;
        }
        public void SetSchema(List<Models.Schema> schema)
        {
            Schema = schema;
        }
        public void SetEnableDataValidation(bool value)
        {
            EnableDataValidation = value;
        }
        public void SetSocketInfo(SocketConfig info)
        {
            SocketInfo = info;
        }
    }
}
