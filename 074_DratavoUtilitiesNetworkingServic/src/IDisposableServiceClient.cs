namespace Dratavo.Utilities.Networking.ServiceModel
{
    /// <summary>
    /// Interface for RestWebService Client
    /// </summary>
    /// <typeparam name="TServiceContract">Type of RestWebService Contract</typeparam>
    public interface IDisposableServiceClient<TServiceContract> : System.IDisposable
    {
        /// <summary>
        /// ServiceFactory
        /// </summary>
        System.ServiceModel.ChannelFactory<TServiceContract> Factory { get; }

        /// <summary>
        /// Service Channel
        /// </summary>
        TServiceContract Channel { get; }
    }
}
