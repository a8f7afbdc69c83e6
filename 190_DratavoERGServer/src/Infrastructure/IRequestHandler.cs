namespace Dratavo.ERG.Infrastructure
{
    /// <summary>
    /// Handles one parsed request; the argument is the request's state object.
    /// </summary>
    public interface IRequestHandler
    {
        void ProcessRequest(object objState);
    }
}
