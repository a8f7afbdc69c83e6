namespace Dratavo.IoT.Protocols.Utilities.PADefinitions
{
    using System.Threading.Tasks;

    /// <summary>
    /// The order Init, Start, Close is not enforced by this interface.
    /// </summary>
    public interface IHandler
    {
        Task ProcessMessageAsync(string json);
        void Init();
        void Start();
        void Close();

        /// <summary>
        /// provied a hook if needed to set a handler
        /// </summary>
        /// <param name="handler"></param>
        void SetMsgHandler(IHandler handler);
    }
}
