namespace Dratavo.CloudLink.Agent.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strings of Resources.resx (the designer class the agent's code reads them through).
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("Dratavo.CloudLink.Agent.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string StartingServices1 => ResourceManager.GetString("StartingServices1", Culture);
        internal static string PressEnterToTerminate => ResourceManager.GetString("PressEnterToTerminate", Culture);
        internal static string FailedToStart => ResourceManager.GetString("FailedToStart", Culture);
        internal static string ErrorMessage => ResourceManager.GetString("ErrorMessage", Culture);
        internal static string PressEnter => ResourceManager.GetString("PressEnter", Culture);
        internal static string UnableToReadConfiguration => ResourceManager.GetString("UnableToReadConfiguration", Culture);
        internal static string InvalidConfiguration => ResourceManager.GetString("InvalidConfiguration", Culture);
        internal static string UnableToConfigure => ResourceManager.GetString("UnableToConfigure", Culture);
        internal static string ServicesStarted => ResourceManager.GetString("ServicesStarted", Culture);
        internal static string WebApiServicesStarting => ResourceManager.GetString("WebApiServicesStarting", Culture);
        internal static string WebApiServicesStarted => ResourceManager.GetString("WebApiServicesStarted", Culture);
        internal static string StoppingServiceHosts => ResourceManager.GetString("StoppingServiceHosts", Culture);
        internal static string ServicesStopped => ResourceManager.GetString("ServicesStopped", Culture);
        internal static string WebApiServicesStopping => ResourceManager.GetString("WebApiServicesStopping", Culture);
        internal static string WebApiServicesStopped => ResourceManager.GetString("WebApiServicesStopped", Culture);
        internal static string ServiceNameWithCompany => ResourceManager.GetString("ServiceNameWithCompany", Culture);
        internal static string ServiceName => ResourceManager.GetString("ServiceName", Culture);
    }
}
