namespace Dratavo.HelpDesk.Framework.SelfHost.Logging
{
    using Microsoft.Owin.Logging;
    using log4net;

    /// <summary>
    /// The Owin logger factory is used to create the logger object which is used by Owin class (see <see cref="OwinLogger"/>) 
    /// This is used while creating the startup file to subscribe this factory with the Owin service.
    /// </summary>
    public class OwinLoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// Private Constant :- Holds Logger Instance
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(OwinLoggerFactory));
        /// <summary>
        /// This function is called by the Owin until to create the logger
        /// </summary>
        /// <param name="name">name of the logger</param>
        /// <returns>the instance of <see cref="ILogger"/> which is <see cref="OwinLogger"/></returns>
        public ILogger Create(string name)
        {
            // A new OwinLogger is created for every call; instances are not cached by name.
            Log.DebugFormat("Creating Owin Logger: {0}", name);
            return (new OwinLogger(name));
        }
    }
}
